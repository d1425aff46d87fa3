/*
 * Uses the standard required check, but takes its message from a settable localization key that
 * defaults to Messages.Required. The field name fills format argument 0.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class RequiredLocalizedAttribute : RequiredAttribute
    {
        public string LocalizationKey { get; set; } = "Messages.Required";

        public override string FormatErrorMessage(string name)
        {
            return string.Format(LocalizationHelper.GetLocalized(LocalizationKey), name);
        }
    }
}
