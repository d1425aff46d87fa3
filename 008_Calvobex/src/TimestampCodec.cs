/*
 * Converts a DateTime to and from text made of its seven components, year through millisecond,
 * separated by one of TokenHelper's numbered tokens. On the way back, ItemOption indexes the split
 * pieces, so its order must match the append order in FormatTimestamp. FormatTimestamp writes the
 * "N/A" marker for dates that DateHelpers.IsJanuaryFirst flags. ParseTimestamp maps "N/A", a wrong
 * piece count or any "N/A" field to DateHelpers.GetBaseDate().
 */
using System;
using System.Text;

internal static class TimestampCodec
{
    private enum ItemOption
    {
        Year = 0,

        Month,

        Day,

        Hour,

        Minute,

        Second,

        Millisecond,
    }

    /// <summary>
    /// Evaluates to 7, the number of ItemOption members, which is the piece count ParseTimestamp
    /// requires.
    /// </summary>
    private static readonly int _enumCount = Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    /// 时间类型转换时间字符串方法
    /// </summary>
    /// <param name="split"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    internal static string FormatTimestamp(int split, DateTime time)
    {
        if (DateHelpers.IsJanuaryFirst(time)) return TokenHelper.NotAvailable;

        // split must be 0 to 99; other values throw from TokenHelper.GetToken.
        var joins = TokenHelper.GetToken(split);

        StringBuilder builder = new StringBuilder();
        // Numbers are appended without padding, e.g. 2021-03-05 08:07:09.004 with split 0 gives
        // 2021<;0:>3<;0:>5<;0:>8<;0:>7<;0:>9<;0:>4.
        builder.Append(time.Year);
        builder.Append(joins);

        builder.Append(time.Month);
        builder.Append(joins);

        builder.Append(time.Day);
        builder.Append(joins);

        builder.Append(time.Hour);
        builder.Append(joins);

        builder.Append(time.Minute);
        builder.Append(joins);

        builder.Append(time.Second);
        builder.Append(joins);

        builder.Append(time.Millisecond);

        return builder.ToString();
    }

    /// <summary>
    /// 时间字符串转换时间类型方法
    /// </summary>
    /// <param name="split"></param>
    /// <param name="inputTime"></param>
    /// <returns></returns>
    internal static DateTime ParseTimestamp(int split, string inputTime)
    {
        var value = inputTime.Equals(TokenHelper.NotAvailable);
        if (value) return DateHelpers.GetBaseDate();

        string[] values = TokenHelper.SplitByToken(split, inputTime);

        // The split drops empty pieces, so an empty field shortens the count below 7 and yields
        // the base date.
        if (values.Length != _enumCount)
        {
            return DateHelpers.GetBaseDate();
        }

        int? year = TokenHelper.ParseNullableInt(values[(int)ItemOption.Year]);
        int? month = TokenHelper.ParseNullableInt(values[(int)ItemOption.Month]);
        int? day = TokenHelper.ParseNullableInt(values[(int)ItemOption.Day]);
        int? hour = TokenHelper.ParseNullableInt(values[(int)ItemOption.Hour]);
        int? minute = TokenHelper.ParseNullableInt(values[(int)ItemOption.Minute]);
        int? second = TokenHelper.ParseNullableInt(values[(int)ItemOption.Second]);
        int? millisecond = TokenHelper.ParseNullableInt(values[(int)ItemOption.Millisecond]);

        // A single "N/A" field reads as null and sends the whole value back to the base date.
        if (!year.HasValue
            || !month.HasValue
            || !day.HasValue
            || !hour.HasValue
            || !minute.HasValue
            || !second.HasValue
            || !millisecond.HasValue)
        {
            return DateHelpers.GetBaseDate();
        }

        // Out-of-range parts throw ArgumentOutOfRangeException here, non-numeric parts have
        // already thrown FormatException in ParseNullableInt, and the result's Kind is Unspecified
        // because Kind is not stored.
        var dateTime = new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value, millisecond.Value);

        return dateTime;
    }
}
