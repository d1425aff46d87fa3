/*
 * Resolves a user-facing message by asking the configured localization callback for a key, falling
 * back to a default text, and optionally formatting the result.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace iSiMAN5.Data
{
    internal static class LocalizationHelper
    {
        internal static string Localize(string key, string defaultMessage)
        {
            string message = null;

            if (Configuration.LocalizationHandler != null)
            {
                message = Configuration.LocalizationHandler(key);
            }

            // A null result from the callback, or no callback set at all, selects defaultMessage.
            message = message ?? defaultMessage;

            return message;
        }

        internal static string Localize(string key, string defaultMessage, params string[] formatArgs)
        {
            string message = Localize(key, defaultMessage);

            return string.Format(message, formatArgs);
        }
    }
}
