/*
 * Turns one geometry text into a PlaceGeometry: it splits the text at the given level into a
 * location part and a viewport part, then hands each part to its own parser one level deeper.
 */
using System;

internal class PlaceGeometryParser
{
	#region Fields (1)

	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	private enum ItemOption
	{
		Location,
		Viewport
	}

	#endregion Enums

	#region Methods (1) 

	// Internal Methods (1) 

	/// <summary>
	/// Parse <see cref="Calvobex.GoogleMap.Places.PlaceGeometry"/> instance.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.PlaceGeometry" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.PlaceGeometry ParseGeometry(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// Both parts must be present, exactly two to match Location and Viewport, or the result is
		// null.
		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		return new Calvobex.GoogleMap.Places.PlaceGeometry
		{
			Location = LatLngText.ParseLatLng(level + 1, parts[(Int32) ItemOption.Location]),
			Viewport = LatLngBoundsText.ParseBounds(level + 1, parts[(Int32) ItemOption.Viewport])
		};
	}

	#endregion Methods 
}
