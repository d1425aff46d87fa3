/*
 * Decides whether a row's inspection date lies in the range from the column settings, returning
 * true only when it falls within the set bounds; the grid binds the date and the settings as two
 * values.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using iSiMAN5.App.Model.Settings;

namespace iSiMAN5.App.Converters
{
    class InspectionDateToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly two values of these types returns false. A null date
            // does not pass the DateTime? type test, so rows without a date are never matched.
            if (!(values.Length == 2 && values[0] is DateTime? && values[1] is InspectionDateColumnSettings))
            {
                return false;
            }

            var value = ((DateTime?)values[0]);
            var columnSettings = (InspectionDateColumnSettings)values[1];
            if (columnSettings == null) return false;
            var startDate = columnSettings.StartDate;
            var endDate = columnSettings.EndDate;
            // With no bound set, the filter matches nothing rather than everything.
            if ((startDate == null && endDate == null) || value == null) return false;
            // Only the date parts are compared, so times of day are ignored and both bounds are
            // inclusive. For example, a range from 1 March to 31 March matches a date of 31 March
            // at 18:00, while the day before the start or the day after the end returns false.
            if (endDate == null)
            {
                if (startDate.Value.Date <= value.Value.Date)
                {
                    return true;
                }
            }
            else if (startDate == null)
            {
                if (value.Value.Date <= endDate.Value.Date)
                {
                    return true;
                }
            }
            else
            {
                var result1 = DateTime.Compare(startDate.Value.Date, value.Value.Date);
                var result2 = DateTime.Compare(value.Value.Date, endDate.Value.Date);
                if (result1 <= 0 && result2 <= 0)
                {
                    return true;
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
