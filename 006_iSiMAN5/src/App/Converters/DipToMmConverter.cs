/*
 * Converts WPF device-independent units to millimetres by multiplying by a fixed factor, and back
 * by dividing by the same factor.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace iSiMAN5.App.Converters
{
    public class DipToMmConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double dip)
            {
                // For example, 96 units multiplied by 0.2645833… gives about 25.4.
                return dip * 0.2645833194255829;
            }
            // Non-double values, including boxed ints and null, are returned unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double mm)
            {
                // Dividing by the same factor reverses Convert, so 25.4 gives back about 96.
                return mm / 0.2645833194255829;
            }
            return value;
        }
    }
}
