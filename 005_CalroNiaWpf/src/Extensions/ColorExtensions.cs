/*
 * WPF colour helpers that lighten a colour by a ratio, pick black or white text by perceived
 * brightness, convert to System.Drawing.Color and format as hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace CalroNia.Wpf.Extensions
{
	public static class ColorExtensions
	{
		/// <summary>
		/// Lightens a color by factor
		/// </summary>
		/// <param name="color">color you are changing</param>
		/// <param name="ratio">ratio between 0 and 1</param>
		/// <returns></returns>
		public static Color Lighten(this Color color, double ratio)
		{
			if (ratio < 0.0 || ratio > 1.0)
			{
				throw new ArgumentException("Ratio was not in allowed range 0...1");
			}

			var colors = new List<int>(3);

			colors.Add(color.R);
			colors.Add(color.G);
			colors.Add(color.B);

			var max = colors.Max();
			// The same amount is added to every channel, capped so the brightest one reaches at
			// most 255 and no channel overflows. E.g. (100,50,0) at 0.5: ceil(77.5) = 78, giving
			// (178,128,78).
			var increment = (int)Math.Ceiling((255 - max) * ratio);

			// Alpha is always set to 255, dropping any transparency of the input.
			return new Color { A = 255, R = (byte)(color.R + increment), G = (byte)(color.G + increment), B = (byte)(color.B + increment) };
		}

		public static Color GetContrastingTextColor(this Color color)
		{
			var r = color.R;
			var g = color.G;
			var b = color.B;

			// Weighted sum with integer division; pure red gives 255*299/1000 = 76, below 128, so
			// white text.
			var brightness = ((r * 299) + (g * 587) + (b * 114)) / 1000;

			return (brightness < 128) ? Colors.White : Colors.Black;
		}

		public static System.Drawing.Color Convert(this System.Windows.Media.Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		public static string ToHex(this Color color)
		{
			// Alpha is left out; channels are upper-case two-digit hex, e.g. "#FF8000".
			return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
		}
	}
}
