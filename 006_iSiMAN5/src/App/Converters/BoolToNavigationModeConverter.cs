/*
 * Maps a bool to the Syncfusion grid navigation mode, selecting cell navigation for true and row
 * navigation for false; only the one-way direction is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.App.Converters
{
    class BoolToNavigationModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool, because the unboxing cast throws for null or any other
            // type.
            return (bool)value ? NavigationMode.Cell : NavigationMode.Row;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
