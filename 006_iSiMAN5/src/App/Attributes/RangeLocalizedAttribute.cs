/*
 * Uses the standard range check but replaces its message with the localized Range text. Minimum
 * and Maximum fill format arguments 0 and 1.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class RangeLocalizedAttribute : RangeAttribute
    {
        public RangeLocalizedAttribute(int minimum, int maximum) : base(minimum, maximum)
        { }

        public RangeLocalizedAttribute(double minimum, double maximum) : base(minimum, maximum)
        { }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(LocalizationHelper.GetLocalized("Messages.Range"), Minimum, Maximum);
        }
    }
}
