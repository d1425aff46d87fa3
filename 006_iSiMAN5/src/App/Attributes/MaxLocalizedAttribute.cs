/*
 * Validates that a number typed as text does not exceed an int or double maximum, and shows
 * localized messages. IsValid converts the text according to OperandType, records whether the
 * conversion threw, then compares the result with Maximum. FormatErrorMessage reads that record to
 * choose between the invalid-number message and the maximum message. It therefore describes only
 * the last IsValid call on the same instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Attributes
{
    internal class MaxLocalizedAttribute : ValidationAttribute
    {
        /// <summary>
        /// This flag is reset at the start of every IsValid call. It is set only when the
        /// conversion throws.
        /// </summary>
        private bool _invalidNumber;

        public MaxLocalizedAttribute(int maximum)
        {
            Maximum = maximum;
            OperandType = typeof(int);
        }

        public MaxLocalizedAttribute(double maximum)
        {
            Maximum = maximum;
            OperandType = typeof(double);
        }

        public object Maximum { get; private set; }
        public Type OperandType { get; private set; }

        /// <summary>
        /// The conversion is built once, on the first IsValid call, and is reused afterwards.
        /// </summary>
        private Func<string, object> Conversion { get; set; }

        public override string FormatErrorMessage(string name)
        {
            if (_invalidNumber)
            {
                return LocalizationHelper.GetLocalized("Messages.EnterValidNumber");
            }
            return string.Format(LocalizationHelper.GetLocalized("Messages.Max"), Maximum);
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
            // The converted value has the same type as Maximum, so CompareTo works. For example,
            // with Maximum 100, the input "120" gives -1 and fails, while "100" gives 0 and
            // passes.
            return ((IComparable)this.Maximum).CompareTo(convertedValue) >= 0;
        }

        private void SetupConversion()
        {
            if (Conversion == null)
            {
                if (OperandType == typeof(int))
                {
                    // Integers parse with the application's configured culture.
                    Conversion = v => Convert.ToInt32(v, Program.Settings.Culture);
                }
                else if (OperandType == typeof(double))
                {
                    // Commas are turned into dots before parsing with English culture, so both
                    // "2,5" and "2.5" read as 2.5.
                    Conversion = v => Convert.ToDouble(v.Replace(",", "."), CultureInfo.GetCultureInfo("en"));
                }
            }
        }
    }
}
