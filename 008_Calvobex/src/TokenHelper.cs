/*
 * Supplies the text encoding the other converters share: 100 separator tokens "<;0:>" through
 * "<;99:>" built once in the static constructor, an "N/A" marker for missing values, and paired
 * format and parse helpers. Writers turn nulls or empty strings into "N/A" and join items with the
 * token chosen by index. Readers split on the same index and turn "N/A" back into null, so both
 * sides must use the same index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

internal static class TokenHelper
{
    private const string TokenPrefix = "<;";
    private const string TokenSuffix = ":>";
    /// <summary>
    /// Fixes the valid token indexes at 0 to 99; GetToken and SplitByToken throw
    /// ArgumentOutOfRangeException outside that range.
    /// </summary>
    private const int TokenCount = 100;
    internal const string NotAvailable = "N/A";

    private static readonly List<string> _splitOptions;

    static TokenHelper()
    {
        _splitOptions = new List<string>();

        for (int i = 0; i < TokenCount; i++)
        {
            _splitOptions.Add(BuildToken(i));
        }
    }

    private static string BuildToken(int index)
    {
        // The closing suffix keeps tokens distinct when splitting: "<;1:>" does not occur inside
        // "<;10:>", because the 1 there is followed by 0 rather than the colon.
        return TokenPrefix + index + TokenSuffix;
    }

    internal static string GetToken(int type)
    {
        return _splitOptions[type];
    }

    #region 分割字符-分割还原方法
    internal static string[] SplitByToken(int type, string value)
    {
        // Empty pieces are dropped, so an empty value gives an empty array; an item whose own text
        // contains the token splits into extra pieces.
        return value.Split(new string[] { _splitOptions[type] }, StringSplitOptions.RemoveEmptyEntries);
    }
    #endregion

    #region 类型转换方法
    /// <summary>
    /// 类型转换方法-可空布尔
    /// </summary>
    /// <param name="value">可空布尔值</param>
    /// <returns>转换结果</returns>
    internal static string FormatNullableBool(bool? value)
    {
        if (value.HasValue)
        {
            // Invariant culture gives "True" or "False", which bool.Parse in ParseNullableBool
            // reads back.
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        return NotAvailable;
    }

    /// <summary>
    /// 类型转换方法-可空整形
    /// </summary>
    /// <param name="value">可空整形值</param>
    /// <returns>转换结果</returns>
    internal static string FormatNullableBool(int? value)
    {
        if (value.HasValue)
        {
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        return NotAvailable;
    }

    /// <summary>
    ///  类型转换方法-可空双精度浮点
    /// </summary>
    /// <param name="value">可空双精度浮点值</param>
    /// <returns>转换结果</returns>
    internal static string FormatNullableBool(double? value)
    {
        if (value.HasValue)
        {
            // Invariant culture writes '.' as the decimal point, matching the culture double.Parse
            // uses in ParseNullableDouble.
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        return NotAvailable;
    }

    /// <summary>
    /// 类型转换方法-字符串
    /// </summary>
    /// <param name="value">字符串值</param>
    /// <returns>转换结果</returns>
    internal static string FormatString(string value)
    {
        // Empty strings also become "N/A", so NullIfSentinel later returns them as null rather
        // than empty.
        if (string.IsNullOrEmpty(value))
        {
            return NotAvailable;
        }
        return value;
    }
    #endregion

    #region 日志内容-分割字符-合并方法
    /// <summary>
    /// 日志内容-分割字符-合并方法
    /// </summary>
    /// <param name="split">分割字符</param>
    /// <param name="strings">字符串列表</param>
    /// <returns>合并结果</returns>
    internal static string JoinItems(int split, List<string> strings)
    {
        // A null or empty list yields an empty string, not "N/A"; ParseStringList reads that empty
        // string back as null.
        if (strings == null || strings.Count == 0)
        {
            return string.Empty; ;
        }

        StringBuilder builder = new StringBuilder();
        string splitString = GetToken(split);
        for (int i = 0; i < strings.Count; i++)
        {
            // Example: ["a", null, "b"] with split 2 gives "a<;2:>N/A<;2:>b"; tokens go only
            // between items, so a single item yields no token.
            builder.Append(FormatString(strings[i]));

            if (i < strings.Count - 1)
            {
                builder.Append(splitString);
            }
        }

        return builder.ToString();
    }
    #endregion

    #region 日志内容-分割字符-分割拆解方法
    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空布尔
    /// </summary>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static bool? ParseNullableBool(string value)
    {
        // value must not be null, since Equals would throw; text other than "N/A" that is not a
        // boolean throws FormatException from bool.Parse.
        if (value.Equals(NotAvailable))
        {
            return null;
        }

        return bool.Parse(value);
    }

    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空整形
    /// </summary>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static int? ParseNullableInt(string value)
    {
        if (value.Equals(NotAvailable))
        {
            return null;
        }

        // Non-numeric text throws FormatException and values outside Int32 throw
        // OverflowException; nothing here catches them.
        return int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空整形列表
    /// </summary>
    /// <param name="split">分割字符</param>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static List<int> ParseIntList(int split, string value)
    {
        // Returns null, never an empty list, for "N/A", for input that splits into no pieces and
        // for input whose pieces are all "N/A"; "N/A" pieces are skipped, so positions are not
        // kept.
        if (value.Equals(NotAvailable))
        {
            return null;
        }

        string[] strings = SplitByToken(split, value);
        if (strings.Length < 1) return null;

        List<int> temps = new List<int>();
        for (int i = 0; i < strings.Length; i++)
        {
            int? temp = ParseNullableInt(strings[i]);
            if (temp != null)
            {
                temps.Add(temp.Value);
            }
        }

        if (temps.Count <= 0)
        {
            return null;
        }

        return temps;
    }

    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空双精度浮点
    /// </summary>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static double? ParseNullableDouble(string value)
    {
        if (value.Equals(NotAvailable))
        {
            return null;
        }

        // Non-numeric text throws FormatException, and nothing here catches it.
        return double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空字符串
    /// </summary>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static string NullIfSentinel(string value)
    {
        // Inverse of FormatString, except that an empty string, written as "N/A", comes back as
        // null.
        if (!value.Equals(NotAvailable))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// 日志内容-分割字符-分割拆解方法-可空字符串列表
    /// </summary>
    /// <param name="split">分割字符</param>
    /// <param name="value">日志内容</param>
    /// <returns>分割拆解结果</returns>
    internal static List<string> ParseStringList(int split, string value)
    {
        // Example: "a<;2:>N/A<;2:>b" with split 2 splits into a, N/A, b and returns ["a", "b"];
        // like ParseIntList, it returns null instead of an empty list.
        if (value.Equals(NotAvailable))
        {
            return null;
        }

        string[] strings = SplitByToken(split, value);

        List<string> temps = new List<string>();
        for (int i = 0; i < strings.Length; i++)
        {
            string temp = NullIfSentinel(strings[i]);
            if (temp != null)
            {
                temps.Add(temp);
            }
        }

        if (temps.Count <= 0)
        {
            return null;
        }

        return temps;
    }
    #endregion
}
