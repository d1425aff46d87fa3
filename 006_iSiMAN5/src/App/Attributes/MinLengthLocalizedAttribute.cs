/*
 * Uses the standard minimum-length check but replaces its message with the localized MinLength
 * text. The required length fills format argument 0.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class MinLengthLocalizedAttribute : MinLengthAttribute
    {
        public MinLengthLocalizedAttribute(int length) : base(length)
        {
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(LocalizationHelper.GetLocalized("Messages.MinLength"), Length);
        }
    }
}
