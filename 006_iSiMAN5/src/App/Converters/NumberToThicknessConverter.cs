/*
 * Turns a number into a uniform Thickness, with the same value on all four sides, and back to a
 * number from the Thickness.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Converters
{
    class NumberToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and UnsetValue are passed through unchanged; other values go through the
            // Convert<double> extension.
            if (value == null || value == DependencyProperty.UnsetValue) return value;
            else return new Thickness(value.Convert<double>());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the left side is returned, so a Thickness with different sides loses the other
            // three values.
            return ((Thickness)value).Left;
        }
    }
}
