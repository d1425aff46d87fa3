/*
 * Validates that a value converts to a nullable int through the Convert extension. Any exception
 * from that conversion yields the localized EnterValidNumber message.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Attributes
{
    internal class IntAttribute : ValidationAttribute
    {
        public override string FormatErrorMessage(string name)
        {
            return LocalizationHelper.GetLocalized("Messages.EnterValidNumber");
        }

        public override bool IsValid(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                // Null input, and any value whose text is empty, passes without a conversion
                // attempt.
                return true;
            }
            
            try
            {
                value.Convert<int?>();
                return true;
            }
            catch
            { 
                return false;
            }
        }
    }
}
