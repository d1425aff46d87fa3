/*
 * Declares the bindable state of a color picker as dependency properties: the selected color, a
 * title, a list mode and a set of custom colors. It also supplies two shared, read-only palettes.
 * The class adds no behavior beyond registering these properties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalroNia.Wpf.Controls
{
	public class ExpandableColorPicker : Control
	{
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public ColorListMode ColorListMode
		{
			get { return (ColorListMode)GetValue(ColorListModeProperty); }
			set { SetValue(ColorListModeProperty, value); }
		}

		public IEnumerable<Color> CustomColors
		{
			get { return (IEnumerable<Color>)GetValue(CustomColorsProperty); }
			set { SetValue(CustomColorsProperty, value); }
		}

		/// <summary>
		/// Binds two-way by default, so a binding on SelectedColor writes the chosen color back to
		/// its source without setting Mode=TwoWay.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ExpandableColorPicker), new FrameworkPropertyMetadata(default(Color))
			{
				BindsTwoWayByDefault = true
			});

		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(nameof(Title), typeof(string), typeof(ExpandableColorPicker), new PropertyMetadata(null));

		/// <summary>
		/// Defaults to ColorListMode.None.
		/// </summary>
		public static readonly DependencyProperty ColorListModeProperty =
			DependencyProperty.Register(nameof(ColorListMode), typeof(ColorListMode), typeof(ExpandableColorPicker), new PropertyMetadata(ColorListMode.None));

		/// <summary>
		/// Registered without metadata, so CustomColors is null until set.
		/// </summary>
		public static readonly DependencyProperty CustomColorsProperty =
			DependencyProperty.Register(nameof(CustomColors), typeof(IEnumerable<Color>), typeof(ExpandableColorPicker));

		/// <summary>
		/// Seventeen named colors from white to black, wrapped read-only so callers cannot change
		/// the shared list.
		/// </summary>
		public static IReadOnlyList<Color> StandardColors { get; } = new List<Color>()
		{
			Colors.White,
			Colors.Yellow,
			Colors.Orange,
			Colors.Red,
			Colors.Fuchsia,
			Colors.Purple,
			Colors.Maroon,
			Colors.Lime,
			Colors.Olive,
			Colors.Green,
			Colors.Teal,
			Colors.Aqua,
			Colors.Blue,
			Colors.Navy,
			Colors.Silver,
			Colors.Gray,
			Colors.Black,
		}.AsReadOnly();

		/// <summary>
		/// The same seventeen colors with Transparent added first, eighteen in all.
		/// </summary>
		public static IReadOnlyList<Color> StandardWithTransparentColors { get; } = new List<Color>()
		{
			Colors.Transparent,
			Colors.White,
			Colors.Yellow,
			Colors.Orange,
			Colors.Red,
			Colors.Fuchsia,
			Colors.Purple,
			Colors.Maroon,
			Colors.Lime,
			Colors.Olive,
			Colors.Green,
			Colors.Teal,
			Colors.Aqua,
			Colors.Blue,
			Colors.Navy,
			Colors.Silver,
			Colors.Gray,
			Colors.Black,
		}.AsReadOnly();
	}
}
