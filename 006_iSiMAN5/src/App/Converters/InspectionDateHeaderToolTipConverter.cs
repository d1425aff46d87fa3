/*
 * Builds the tooltip text for the inspection-date column header, appending the active date range
 * to the localized column title when one is set.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;

namespace iSiMAN5.App.Converters
{
    class InspectionDateHeaderToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not column settings, null included, yields just the localized
            // title.
            if (!(value is InspectionDateColumnSettings columnSettings))
            {
                return LocalizationHelper.GetLocalized("InspectionDate", true);
            }
            DateTime? startDate = columnSettings.StartDate;
            DateTime? endDate = columnSettings.EndDate;
            string text = LocalizationHelper.GetLocalized("InspectionDate", true);
            string startsOnText = LocalizationHelper.GetLocalized("StartsOnToolTip", true);
            string endsOnText = LocalizationHelper.GetLocalized("EndsOnToolTip", true);
            // With neither bound set there is no range to show, so the bare title is returned.
            if (!startDate.HasValue && !endDate.HasValue)
            {
                return text;
            }
            // The three cases give "title (starts-on-text date)", "title (ends-on-text date)" or
            // "title (start - end)". For example, both bounds set gives the title followed by " ("
            // plus the two short dates joined with " - " and a closing ")". The "d" short date
            // format follows the current thread culture, not the converter's culture argument.
            text += " (";
            if (!endDate.HasValue)
            {
                text = text + startsOnText + " " + startDate.Value.ToString("d");
            }
            else if (!startDate.HasValue)
            {
                text = text + endsOnText + " " + endDate.Value.ToString("d");
            }
            else
            {
                text = text + startDate.Value.ToString("d") + " - " + endDate.Value.ToString("d");
            }
            text += ")";
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
