/*
 * Validates that a number typed as text is not below an int or double minimum, and shows localized
 * messages. IsValid converts the text according to OperandType, records whether the conversion
 * threw, then compares the result with Minimum. FormatErrorMessage chooses its message from that
 * record. It must therefore follow IsValid on the same instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class MinLocalizedAttribute : ValidationAttribute
    {
        /// <summary>
        /// This flag is cleared on every IsValid call. It is set only when the conversion throws,
        /// which switches the message to EnterValidNumber.
        /// </summary>
        private bool _invalidNumber;

        public MinLocalizedAttribute(int minimum)
        {
            Minimum = minimum;
            OperandType = typeof(int);
        }

        public MinLocalizedAttribute(double minimum)
        {
            Minimum = minimum;
            OperandType = typeof(double);
        }


        public object Minimum { get; private set; }
        public Type OperandType { get; private set; }

        /// <summary>
        /// The conversion is created lazily, on the first IsValid call, and then kept.
        /// </summary>
        private Func<string, object> Conversion { get; set; }

        public override string FormatErrorMessage(string name)
        {
            if (_invalidNumber)
            {
                return LocalizationHelper.GetLocalized("Messages.EnterValidNumber");
            }
            return string.Format(LocalizationHelper.GetLocalized("Messages.Min"), Minimum);
        }

        public override bool IsValid(object value)
        {
            _invalidNumber = false;
            SetupConversion();

            if (value == null)
            {
                return true;
            }
            if (value is string && string.IsNullOrEmpty((string)value))
            {
                return true;
            }

            object convertedValue = null;
            try
            {
                convertedValue = Conversion.Invoke(value.ToString());
            }
            catch (Exception)
            {
                _invalidNumber = true;
                return false;
            }
            // For example, with Minimum 0, the input "-3" makes CompareTo return 1 and fails,
            // while "0" returns 0 and passes.
            return ((IComparable)this.Minimum).CompareTo(convertedValue) <= 0;
        }

        private void SetupConversion()
        {
            if (Conversion == null)
            {
                if (OperandType == typeof(int))
                {
                    // Integer text parses with the culture from the application settings.
                    Conversion = v => Convert.ToInt32(v, Program.Settings.Culture);
                }
                else if (OperandType == typeof(double))
                {
                    // Commas are replaced by dots and the text is parsed as English, so "0,5" and
                    // "0.5" give the same double.
                    Conversion = v => Convert.ToDouble(v.Replace(",", "."), CultureInfo.GetCultureInfo("en"));
                }
            }
        }

    }
}
