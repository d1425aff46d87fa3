/*
 * Turns one date-time entry into a DirectionsDateTime. The word is split at the given nesting
 * level into exactly three tokens. Text and time zone each pass through NullIfSentinel, and the
 * value token is parsed as a timestamp one level deeper. An empty word or a wrong token count
 * gives null instead of a partly filled object.
 */
using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// 経路日時の文字列をオブジェクトに反映します.
/// </summary>
internal class DateTimeParser
{
    /// <summary>
    /// 値取得項目
    /// </summary>
    private enum ItemOption
    {
        /// <summary>
        /// Declaration order fixes the token positions (Text 0, TimeZone 1, Value 2) and the
        /// expected count, so reordering or adding members changes the parsing.
        /// </summary>
        Text,
        TimeZone,
        Value,
    }


    #region 定数

    /// <summary>
    /// 値取得項目最大値
    /// </summary>
    private static readonly int maxItemValue =
        Enum.GetValues(typeof(ItemOption)).Length;

    #endregion


    /// <summary>
    /// DirectionsDateTimeに対する解析処理を実行します.
    /// </summary>
    /// <param name="size">要素をコレクションから得るための要素数</param>
    /// <param name="word">経路日時の情報</param>
    /// <returns>
    /// 経路日時オブジェクト<br />
    /// 経路日時情報がない場合：null
    /// </returns>
    internal static DirectionsDateTime ParseDateTime(int size, string word)
    {
        // A null word throws here, because Equals is called on it as an instance; only the empty
        // string maps to null.
        if (word.Equals(string.Empty))
        { return null; }
        var combinationWord = TokenHelper.SplitByToken(size, word);
        // With two or four tokens, for example, no fields are read at all.
        if (combinationWord.Length != maxItemValue)
        { return null; }

        // Value uses size + 1 because the timestamp token carries its own inner tokens.
        return new DirectionsDateTime
        {
            Text = TokenHelper.NullIfSentinel(combinationWord[(int)ItemOption.Text]),
            TimeZone = TokenHelper.NullIfSentinel(combinationWord[(int)ItemOption.TimeZone]),
            Value = TimestampCodec.ParseTimestamp(size + 1, combinationWord[(int)ItemOption.Value])
        };
    }
}
