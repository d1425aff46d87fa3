/*
 * Builds PlaceOpeningHours from a three-part text that holds an open-now flag, a list of periods
 * and a list of weekday lines, each found by its position in ItemOption order.
 */
using System;

internal class PlaceOpeningHoursParser
{
	#region Fields (1)

	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	private enum ItemOption
	{
		OpenNow,
		Periods,
		WeekdayText
	}

	#endregion Enums

	#region Methods (1) 

	// Internal Methods (1) 

	/// <summary>
	/// Parse <see cref="Calvobex.GoogleMap.Places.PlaceOpeningHours"/> instance.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.PlaceOpeningHours" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.PlaceOpeningHours ParseOpeningHours(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// Only a split with exactly three parts is accepted; any other count returns null.
		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		// OpenNow is read as a plain value with no level, while periods and weekday lines are
		// split again one level deeper.
		return new Calvobex.GoogleMap.Places.PlaceOpeningHours
		{
			OpenNow = TokenHelper.ParseNullableBool(parts[(Int32) ItemOption.OpenNow]),
			Periods = PlaceOpeningHoursPeriodParser.ParseOpeningHoursPeriods(level + 1, parts[(Int32) ItemOption.Periods]),
			WeekdayText = TokenHelper.ParseStringList(level + 1, parts[(Int32) ItemOption.WeekdayText])
		};
	}

	#endregion Methods 
}
