/*
 * Reads one opening time from a two-part text, with a day number at index 0 and a time string at
 * index 1, and returns null for empty input or any other part count.
 */
using System;

internal class PlaceOpeningHoursTimeParser
{
	#region Fields (1)

	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	private enum ItemOption
	{
		Day,
		Time
	}

	#endregion Enums

	#region Methods (1) 

	// Internal Methods (1) 

	/// <summary>
	/// Parse <see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursTime"/> instance.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursTime" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.PlaceOpeningHoursTime ParseOpeningHoursTime(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		// Both fields are scalar, so neither is split further and no level is passed on.
		return new Calvobex.GoogleMap.Places.PlaceOpeningHoursTime
		{
			Day = TokenHelper.ParseNullableInt(parts[(Int32) ItemOption.Day]),
			Time = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Time])
		};
	}

	#endregion Methods 
}
