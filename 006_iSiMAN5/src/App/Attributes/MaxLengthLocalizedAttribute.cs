/*
 * Uses the standard maximum-length check but replaces its message with the localized MaxLength
 * text. The allowed length fills format argument 0.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class MaxLengthLocalizedAttribute : MaxLengthAttribute
    {
        public MaxLengthLocalizedAttribute(int length) : base(length)
        {
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(LocalizationHelper.GetLocalized("Messages.MaxLength"), Length);
        }
    }
}
