/*
 * Turns each ColorTheme value into a list of brushes for chart series, built once when the class
 * is first used. Themes with their own hex palette get parsed colours and matching solid brushes.
 * The others are matched by name against the chart library's built-in ChartColorPalette and take
 * its brushes. GetBrushes is then a plain lookup in the prepared table.
 */
using Syncfusion.UI.Xaml.Charts;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace iSiMAN5.App.Model.Charts
{
	public static class ChartTheme
	{
		/// <summary>
		/// Hand-picked palettes: the first seven hold 13 colours and the last four hold 8. Every
		/// string must parse as a colour, because a bad one makes the static constructor throw and
		/// leaves the whole class unusable.
		/// </summary>
		private static readonly Dictionary<ColorTheme, List<string>> _colorsHex = new Dictionary<ColorTheme, List<string>>
		{
			//https://gka.github.io/palettes/#/13|d|00876c,de2626|ffef1c,47b90f,3afea2|1|1
			{ColorTheme.Rainbow, new List<string>{"#00876c", "#37966d", "#59a56d", "#79b36d", "#99c06e", "#bbcd70", "#ded876", "#dfc259", "#e0a93f", "#e2902c", "#e27420", "#e15320", "#de2626" } },
			//https://gka.github.io/palettes/#/13|d|8f4f14,de2626|ffef1c,47b90f,3afea2|1|1
			{ColorTheme.Sahara, new List<string>{"#8f4f14", "#a26029", "#b4713d", "#c78351", "#da9565", "#eca87a", "#ffbb8f", "#faa778", "#f59263", "#f07d51", "#eb6540", "#e44b32", "#de2626" } },
			//https://gka.github.io/palettes/#/13|d|8f5236,8541da|95a7ff,47b90f,3afea2|1|1
			{ColorTheme.BrownBlue, new List<string>{"#8f5236", "#a75e4d", "#bd6b67", "#d17a82", "#e38a9f", "#f29cbd", "#ffafdc", "#f197d7", "#de81d5", "#c76cd5", "#aa5bd7", "#854dda", "#4c43de" } },
			//https://gka.github.io/palettes/#/13|d|8f8917,4c43de|95a7ff,47b90f,3afea2|1|1
			{ColorTheme.Scheme20, new List<string>{"#8f8917", "#ae8c2e", "#c88f47", "#dd9462", "#ed9b7d", "#f9a499", "#ffb0b4", "#fa95ac", "#f07aad", "#de61b4", "#c24ec0", "#9844cf", "#4c43de" } },
			//https://gka.github.io/palettes/#/13|d|578f1b,006bf9|95a7ff,47b90f,3afea2|1|1
			{ColorTheme.Lagoon, new List<string>{"#578f1b", "#45a146", "#29b16d", "#00c194", "#00d0ba", "#00dede", "#00ebff", "#00d6ff", "#00bfff", "#00a6ff", "#008aff", "#006bf9", "#4c43de" } },
			//https://gka.github.io/palettes/#/13|d|7b8f21,de896b|95a7ff,47b90f,3afea2|1|1
			{ColorTheme.Brazil, new List<string>{"#7b8f21", "#929a2f", "#a8a53d", "#beb04b", "#d4bb5b", "#eac66b", "#ffd17c", "#fcc477", "#f8b874", "#f3ac71", "#eda06e", "#e6946c", "#de896b" } },
			//https://gka.github.io/palettes/#/13|d|22188f,de896b|ffb5e4,ca84e1,c97fff|1|1
			{ColorTheme.DarkSide, new List<string>{"#22188f", "#5b2b9b", "#8342a7", "#a65cb4", "#c678c3", "#e495d2", "#ffb5e4", "#ffaad0", "#ffa1bc", "#fb99a7", "#f49292", "#ea8d7e", "#de896b" } },
			//https://gka.github.io/palettes/#/8|s|1c5c16,ffa600,0|0|1
			{ColorTheme.Jungle, new List<string>{"#1c5c16", "#396a0e", "#557700", "#728300", "#928e00", "#b49800", "#d9a000", "#ffa600" } },
			//https://gka.github.io/palettes/#/8|s|86a845,d045ff|0|1
			{ColorTheme.Africa, new List<string>{"#86a845", "#a99b21", "#ce890f", "#ef6d29", "#ff4751", "#ff0a83", "#ff00c0", "#d045ff" } },
			//https://gka.github.io/palettes/#/8|s|ecff1f,4258ff|0|1
			{ColorTheme.Primary, new List<string>{"#ecff1f", "#ffd400", "#ffa21f", "#ff6956", "#ff2787", "#ff00b9", "#cc37e5", "#4258ff" } },
			//https://gka.github.io/palettes/#/8|s|4117ff,ff0000|0|1
			{ColorTheme.BlueRed, new List<string>{"#4117ff", "#a400df", "#d500bb", "#f30096", "#ff0071", "#ff004f", "#ff002e", "#ff0000" } },
		};

		/// <summary>
		/// Holds the parsed colours and the brushes for each theme. Colours is null for themes
		/// taken from the built-in palettes, since only their brushes are fetched.
		/// </summary>
		private static readonly Dictionary<ColorTheme, (List<Color>? colors, List<Brush>? brushes)> _specification = new Dictionary<ColorTheme, (List<Color>?, List<Brush>?)>();

		static ChartTheme()
		{
			// One colour model instance serves all built-in palette lookups.
			var chartColorModel = new ChartColorModel();

			foreach (ColorTheme colorTheme in (ColorTheme[])Enum.GetValues(typeof(ColorTheme)))
			{
				// Custom gets no entry, so GetBrushes(ColorTheme.Custom) returns null.
				if (colorTheme == ColorTheme.Custom)
					continue;

				if (_colorsHex.Keys.Contains(colorTheme))
				{
					var colors = _colorsHex[colorTheme].Select(x => (Color)ColorConverter.ConvertFromString(x)).ToList();
					var brushes = colors.Select(x => (Brush)new SolidColorBrush(x)).ToList();
					_specification.Add(colorTheme, (colors, brushes));
				}
				else
				{
					string colorThemeString = colorTheme.ToString();
					// A leading "Sf" is trimmed with the Tail extension before the name is parsed.
					// A name that still matches no ChartColorPalette member gets no entry, and
					// GetBrushes returns null for it.
					if (colorThemeString.StartsWith("Sf"))
						colorThemeString = colorThemeString.Tail("Sf");

					if (Enum.TryParse(colorThemeString, out ChartColorPalette colorPalette))
						_specification.Add(colorTheme, (null, chartColorModel.GetBrushes(colorPalette)));
				}
			}
		}

		/// <summary>
		/// Returns the stored list itself, so every caller for a theme shares the same list and
		/// brush instances. Returns null for Default and for unmatched themes.
		/// </summary>
		public static List<Brush>? GetBrushes(ColorTheme theme)
		{
			if (_specification.ContainsKey(theme))
				return _specification[theme].brushes;
			
			return null;
		}
	}
}
