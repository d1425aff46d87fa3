/*
 * Parses opening-hours periods from delimited text. ParseOpeningHoursPeriods splits the list at
 * its level and parses each item one level deeper with ParseOpeningHoursPeriod. That method
 * expects a close part followed by an open part, and it hands each part to
 * PlaceOpeningHoursTimeParser a further level down.
 */
using System;
using System.Collections.Generic;

internal class PlaceOpeningHoursPeriodParser
{
	#region Fields (1)

	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	/// <summary>
	/// Close comes before Open here, so the close time is read from index 0 and the open time from
	/// index 1.
	/// </summary>
	private enum ItemOption
	{
		Close,
		Open
	}

	#endregion Enums

	#region Methods (2) 

	// Internal Methods (2) 

	/// <summary>
	/// Parse <see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod"/> instance.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod ParseOpeningHoursPeriod(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// A period whose split has other than two parts is dropped as null.
		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		return new Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod
		{
			Close = PlaceOpeningHoursTimeParser.ParseOpeningHoursTime(level + 1, parts[(Int32) ItemOption.Close]),
			Open = PlaceOpeningHoursTimeParser.ParseOpeningHoursTime(level + 1, parts[(Int32) ItemOption.Open])
		};
	}

	/// <summary>
	/// Parse list of <see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod"/> instances.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return list of <c><see cref="Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod" /></c> instances.</returns>
	internal static List<Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod> ParseOpeningHoursPeriods(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// Null or zero parts give null rather than an empty list.
		if (parts == null ||
		    parts.Length == 0)
			return null;

		#endregion Check

		List<Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod> list = new List<Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod>();

		foreach (string subvalue in parts)
		{
			Calvobex.GoogleMap.Places.PlaceOpeningHoursPeriod result = ParseOpeningHoursPeriod(level + 1, subvalue);

			#region Check

			// Malformed periods are skipped, so three items with one bad one give two periods, and
			// the list is empty, not null, when every item fails.
			if (result == null)
				continue;

			#endregion Check

			list.Add(result);
		}

		return list;
	}

	#endregion Methods 
}
