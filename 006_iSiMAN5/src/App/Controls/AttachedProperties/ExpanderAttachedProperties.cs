/*
 * Provides attached properties for an Expander. ButtonRotation, HeaderBackground and
 * HeaderForeground only store values and have no change callbacks, and nothing in this class reads
 * them. KeepOpen is the only property with behavior: it pins the expander open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	class ExpanderAttachedProperties
	{
		public static readonly DependencyProperty ButtonRotationProperty =
		DependencyProperty.RegisterAttached(
			"ButtonRotation",
			typeof(double),
			typeof(ExpanderAttachedProperties),
			new FrameworkPropertyMetadata(0.0));

		public static void SetButtonRotation(DependencyObject element, double value)
		{
			element.SetValue(ButtonRotationProperty, value);
		}

		public static double GetButtonRotation(DependencyObject element)
		{
			return (double)element.GetValue(ButtonRotationProperty);
		}


		public static readonly DependencyProperty KeepOpenProperty =
		DependencyProperty.RegisterAttached(
			"KeepOpen",
			typeof(bool),
			typeof(ExpanderAttachedProperties),
			new FrameworkPropertyMetadata(false, KeepOpenChangedCallback));

		public static void SetKeepOpen(DependencyObject element, bool value)
		{
			element.SetValue(KeepOpenProperty, value);
		}

		public static bool GetKeepOpen(DependencyObject element)
		{
			return (bool)element.GetValue(KeepOpenProperty);
		}

		private static void KeepOpenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is Expander expander)
			{
				// Turning KeepOpen on expands the expander and re-expands it after every Collapsed
				// event, so the user cannot collapse it. Turning KeepOpen off removes that handler
				// and collapses the expander, even if it was open before the property was set.
				if (GetKeepOpen(d))
				{
					expander.Collapsed += Expander_Collapsed;
					expander.IsExpanded = true;
				}
				else
				{
					expander.Collapsed -= Expander_Collapsed;
					expander.IsExpanded = false;
				}
			}
		}

		private static void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			// Collapsed is raised after IsExpanded has become false, so setting it back to true
			// reopens the expander at once.
			if (sender is Expander expander)
				expander.IsExpanded = true;
		}


		/// <summary>
		/// Defaults to null. With no callback, changing either header brush has no effect beyond
		/// what bindings to it do.
		/// </summary>
		public static readonly DependencyProperty HeaderBackgroundProperty =
		DependencyProperty.RegisterAttached(
			"HeaderBackground",
			typeof(Brush),
			typeof(ExpanderAttachedProperties),
			new FrameworkPropertyMetadata(null));

		public static void SetHeaderBackground(DependencyObject element, Brush value)
		{
			element.SetValue(HeaderBackgroundProperty, value);
		}

		public static Brush GetHeaderBackground(DependencyObject element)
		{
			return (Brush)element.GetValue(HeaderBackgroundProperty);
		}

		public static readonly DependencyProperty HeaderForegroundProperty =
		DependencyProperty.RegisterAttached(
		"HeaderForeground",
		typeof(Brush),
		typeof(ExpanderAttachedProperties),
		new FrameworkPropertyMetadata(null));

		public static void SetHeaderForeground(DependencyObject element, Brush value)
		{
			element.SetValue(HeaderForegroundProperty, value);
		}

		public static Brush GetHeaderForeground(DependencyObject element)
		{
			return (Brush)element.GetValue(HeaderForegroundProperty);
		}
	}
}
