/*
 * Numeric helpers for turning NaN into null, printing rounded distances and areas with a unit
 * switch, clamping to a range and rounding down.
 */
using System;

namespace CalroNia.Wpf.Extensions
{
	public static class DoubleExtensions
	{
		public static double? NaNToNull(this double? val)
		{
			if (val.HasValue && double.IsNaN(val.Value))
			{
				return null;
			}
			return val;
		}

		public static double? NaNToNull(this double val)
		{
			if (double.IsNaN(val))
			{
				return null;
			}
			return val;
		}

		public static string ToDistanceString(this double meters, int decimals = 2)
		{
			var units = "m";
			// Switches only above 1000, so 1000 prints as "1000 m" and 1500 as "1.5 km"; the
			// number is formatted with the current culture.
			if (meters > 1000) { meters /= 1000; units = "km"; }
			return Math.Round(meters, decimals) + " " + units;
		}

		public static string ToAreaString(this double meters, int decimals = 2)
		{
			var units = "m²";
			// Same rule at one million: 2500000 gives "2.5 km²".
			if (meters > 1000000) { meters /= 1000000; units = "km²"; }
			return Math.Round(meters, decimals) + " " + units;
		}

		public static double ToRange(this double value, double min, double max)
		{
			// NaN fails both comparisons and is returned unchanged.
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static double RoundDown(this double number, int decimalPlaces)
		{
			// Floor rounds toward negative infinity: 1.239 with 2 places gives 1.23, and -1.231
			// gives -1.24.
			return Math.Floor(number * Math.Pow(10, decimalPlaces)) / Math.Pow(10, decimalPlaces);
		}
	}
}
