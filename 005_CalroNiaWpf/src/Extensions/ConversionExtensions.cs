/*
 * Converts loosely typed values, such as database fields, into typed ones, and formats numbers and
 * dates with fixed cultures. Null and DBNull both mean "no value". Nullable targets go through
 * their underlying type because Convert.ChangeType cannot produce a Nullable directly. Convert
 * lets exceptions through and TryConvert returns a fallback instead. ConvertDbValue returns null
 * on any failure.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace CalroNia.Wpf.Extensions
{
    public static class ConversionExtensions
    {
        public static T Convert<T>(this object value, T defaultValue)
        {
            if (value == null || value == System.DBNull.Value)
                return defaultValue;
            // The value must implement IConvertible, and the current culture is used; for T =
            // int?, a boxed long 5 becomes int 5 and is then cast to int?.
            return (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        public static T Convert<T>(this object value)
        {
            return value.Convert<T>(default(T));
        }

        public static object Convert(this object value, Type type, object defaultValue)
        {
            if (value == null || value == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }

        public static object Convert(this object value, Type type)
        {
            object defaultValue = null;
            // Value types default to a new zero instance, and reference and Nullable types to
            // null, since a boxed empty Nullable is null.
            if (type.IsValueType)
                defaultValue = Activator.CreateInstance(type);
            return value.Convert(type, defaultValue);
        }

        public static bool CanConvert<T>(this object value)
        {
            // Null and DBNull count as convertible, matching Convert, which returns the default
            // for them.
            if (value == null || value == System.DBNull.Value)
                return true;

            try
            {
                var dummy = (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static T TryConvert<T>(this object value, T failValue = default)
        {
            if (value == null || value == System.DBNull.Value)
                return failValue;
            try
            {
                return (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (System.Exception)
            {
                return failValue;
            }
        }

        public static decimal? TryConvertToInvariantDecimal(this string value, decimal? failValue = null)
        {
            if (string.IsNullOrEmpty(value))
                return failValue;
            try
            {
                var cultureInfo = CultureInfo.GetCultureInfo("en");
                // Commas become dots before parsing with English formatting, so "1,5" and "1.5"
                // both give 1.5; any parse error returns failValue.
                return System.Convert.ToDecimal(value.Replace(",", "."), cultureInfo);
            }
            catch (System.Exception)
            {
                return failValue;
            }
        }

        public static string ToGBString(this float value)
        {
            // British English formatting, which uses a dot as the decimal separator.
            return value.ToString(CultureInfo.GetCultureInfo("en-GB"));
        }

        public static string ToGBString(this double value)
        {
            return value.ToString(CultureInfo.GetCultureInfo("en-GB"));
        }

        public static string ToGBString(this decimal value)
        {
            return value.ToString(CultureInfo.GetCultureInfo("en-GB"));
        }

        public static string ToInvariantString(this DateTime? value)
        {
            if (value == null)
                return null;
            // Seven fractional digits keep the full precision of DateTime ticks, and the fixed
            // pattern lets FromInvariantDateString read the text back.
            return value.Value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        public static string ToInvariantString(this decimal? value)
        {
            if (value == null)
                return null;
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToInvariantString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static DateTime? FromInvariantDateString(this string value)
        {
            try
            {
                // Null or unparseable text throws here, and the exception is caught, so the method
                // returns null.
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
            return null;
        }

        public static int? DiameterToCircumference(this decimal? diameter)
        {
            if (diameter.HasValue)
                return (int)Math.Round(diameter.Value * 3.14159265358979M);

            return null;
        }

        public static int? DiameterToCircumference(this decimal diameter)
        {
            return ((decimal?)diameter).DiameterToCircumference();
        }

        public static decimal? CircumferenceToDiameter(this int? circumference)
        {
            if (circumference.HasValue)
                return Math.Round(circumference.Value / 3.14159265358979M, 1);

            return null;
        }

        public static decimal? CircumferenceToDiameter(this int circumference)
        {
            return ((int?)circumference).CircumferenceToDiameter();
        }

        public static Guid? ToGuid(this string guidString)
        {
            if (Guid.TryParse(guidString, out Guid result))
                return result;
            return null;
        }

        public static string ToHumanReadableByteCount(this long bytes)
        {
            var unit = 1024;
            if (bytes < unit) return $"{bytes} B";
            // The exponent counts whole steps of 1024 and picks the prefix from "kMGTPE", so 1536
            // gives exp 1, then 1.5 and "1.50 kB". The number uses the current culture's decimal
            // separator.
            var exp = (int)(Math.Log(bytes) / Math.Log(unit));
            return string.Format("{0:F2} ", bytes / Math.Pow(unit, exp)) + string.Format("{0}B", "kMGTPE"[exp - 1]);
        }

        public static object ConvertDbValue(this object dbValue, PropertyInfo targetProperty)
        {
            // Unwraps a nullable property type first, so an int? property is handled like int; a
            // bool? property stays bool?, so a null stays null instead of becoming false.
            Type targetType = targetProperty.PropertyType == typeof(bool?) ? typeof(bool?) : Nullable.GetUnderlyingType(targetProperty.PropertyType) ?? targetProperty.PropertyType;
            return dbValue.ConvertDbValue(targetType);
        }

        public static T ConvertDbValue<T>(this object dbValue)
        {
            object converted = dbValue.ConvertDbValue(typeof(T));
            return converted == null ? default(T) : (T)converted;
        }

        public static object ConvertDbValue(this object dbValue, Type targetType)
        {
            // DBNull is turned into null so the cases below only need to test for null.
            dbValue = (dbValue == System.DBNull.Value) ? null : dbValue;

            object value = null;
            try
            {
                // Cases are checked in order. Null into a generic type creates a fresh instance,
                // which for a Nullable type is null.
                if (dbValue == null && targetType.IsGenericType)
                {
                    value = Activator.CreateInstance(targetType);
                }
                else if (targetType == typeof(bool))
                {
                    // For a bool target null gives false, and any other value goes through
                    // ChangeType.
                    value = dbValue.Convert<bool?>().GetValueOrDefault();
                }
                else if (dbValue == null)
                {
                    value = null;
                }
                else if (targetType == (dbValue.GetType()))
                {
                    value = dbValue;
                }
                else if (targetType.IsEnum)
                {
                    // Strings are parsed as a member name or number, case-sensitively; other
                    // values such as integers are taken as the underlying number.
                    if (dbValue is string s)
                        value = Enum.Parse(targetType, s);
                    else
                        value = Enum.ToObject(targetType, dbValue);
                }
                else if (targetType == typeof(Guid?) && dbValue is Guid)
                {
                    Guid v = (Guid)dbValue;
                    value = v;
                }
                else if ((targetType == typeof(Guid) || targetType == typeof(Guid?)) && dbValue is string s)
                {
                    // Malformed text throws here and ends as null through the catch below.
                    value = new Guid(s);
                }
                else
                {
                    value = System.Convert.ChangeType(dbValue, Nullable.GetUnderlyingType(targetType) ?? targetType);
                }
            }
            catch { }

            // Every failure in the cases above was swallowed, so the caller gets null instead of
            // an exception.
            return value;
        }
    }
}
