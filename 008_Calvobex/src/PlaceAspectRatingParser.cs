/*
 * Rebuilds PlaceAspectRating objects from a layered delimited text. ParseAspectRatings splits the
 * list at its level and passes each piece to ParseAspectRating one level deeper. That method
 * splits the piece again and needs exactly one part per ItemOption member, which it reads by
 * position. An item that does not parse becomes null and is left out of the list.
 */
using System;
using System.Collections.Generic;

internal class PlaceAspectRatingParser
{
	#region Fields (1)

	/// <summary>
	/// The number of parts each item must split into, taken from the ItemOption member count (here
	/// 2); adding a member raises the count that every input must match.
	/// </summary>
	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	/// <summary>
	/// Member order is each field's position in the split text: Rating is at index 0 and Type at
	/// index 1.
	/// </summary>
	private enum ItemOption
	{
		Rating,
		Type
	}

	#endregion Enums

	#region Methods (2) 

	// Internal Methods (2) 

	/// <summary>
	/// Parse <see cref="Calvobex.GoogleMap.Places.PlaceAspectRating"/> instance.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.PlaceAspectRating" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.PlaceAspectRating ParseAspectRating(int level, string value)
	{
		#region Check

		// Value must not be null, since Equals is called on it; an empty string means there is no
		// rating and gives null.
		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// Any other count, such as 1 or 3 parts, rejects the whole item rather than mapping parts
		// to the wrong fields.
		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		return new Calvobex.GoogleMap.Places.PlaceAspectRating
		{
			Rating = TokenHelper.ParseNullableInt(parts[(Int32) ItemOption.Rating]),
			Type = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Type])
		};
	}

	/// <summary>
	/// Parse list of <see cref="Calvobex.GoogleMap.Places.PlaceAspectRating"/> instances.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return list of <c><see cref="Calvobex.GoogleMap.Places.PlaceAspectRating" /></c> instances.</returns>
	internal static List<Calvobex.GoogleMap.Places.PlaceAspectRating> ParseAspectRatings(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		if (parts == null ||
		    parts.Length == 0)
			return null;

		#endregion Check

		List<Calvobex.GoogleMap.Places.PlaceAspectRating> list = new List<Calvobex.GoogleMap.Places.PlaceAspectRating>();

		foreach (string subvalue in parts)
		{
			Calvobex.GoogleMap.Places.PlaceAspectRating result = ParseAspectRating(level + 1, subvalue);

			#region Check

			// Malformed items are skipped, so the list can hold fewer entries than the split had,
			// and it is empty rather than null when every item fails.
			if (result == null)
				continue;

			#endregion Check

			list.Add(result);
		}

		return list;
	}

	#endregion Methods 
}
