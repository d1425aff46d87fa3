/*
 * Validates that a value's text converts with TryConvertToInvariantDecimal. If it does not, the
 * localized EnterValidNumber message is reported.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Attributes
{
    internal class DecimalAttribute : ValidationAttribute
    {
        public override string FormatErrorMessage(string name)
        {
            return LocalizationHelper.GetLocalized("Messages.EnterValidNumber");
        }

        public override bool IsValid(object value)
        {
            // Null input, and any value whose text is empty, counts as valid.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return true;
            }

            var result = value.ToString().TryConvertToInvariantDecimal();
            if (!result.HasValue)
                return false;

            return true;
        }
    }
}
