/*
 * Converts Color values to and from text. ToHexString and ToRgbString write the R, G and B
 * channels in that order, each formatted with a format string from StringDecryptor.DecryptString,
 * and ToHexString adds a leading prefix from the same source. ParseHexColor reads three
 * two-character hexadecimal pairs back into a Color and yields Color.Transparent on any failure.
 */
using Calvobex.GoogleMap.DisplaySettings;
using System.Globalization;
using System.Text;

internal static class ColorConverter
{
    /// <summary>
    /// 颜色转换为16进制字符串-带前缀
    /// </summary>
    /// <param name="source">颜色源</param>
    /// <returns></returns>
    internal static string ToHexString(Color source)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringDecryptor.DecryptString("", 61355));
        builder.Append(source.R.ToString(StringDecryptor.DecryptString("", 63132)));
        builder.Append(source.G.ToString(StringDecryptor.DecryptString("", 63132)));
        builder.Append(source.B.ToString(StringDecryptor.DecryptString("", 63132)));
        return builder.ToString();
    }

    /// <summary>
    /// 颜色转换为字符串-不带前缀
    /// </summary>
    /// <param name="source">颜色源</param>
    /// <returns></returns>
    internal static string ToRgbString(Color source)
    {
        return source.R.ToString(StringDecryptor.DecryptString("", 57869))
            + source.G.ToString(StringDecryptor.DecryptString("", 57869))
            + source.B.ToString(StringDecryptor.DecryptString("", 57869));
    }

    /// <summary>
    /// 16进制颜色字符串转颜色对象方法，解析失败返回透明色
    /// </summary>
    /// <param name="value">颜色字符串值</param>
    /// <returns>颜色对象</returns>
    internal static Color ParseHexColor(string value)
    {
        try
        {
            // Removes every occurrence of the decrypted marker first; a null value throws here and
            // the catch below turns that into Color.Transparent.
            string realString = value.Replace(StringDecryptor.DecryptString("", 62949), string.Empty);

            // Only the first six remaining characters are read, e.g. "FF8000" gives FF, 80, 00,
            // that is 255, 128, 0; fewer than six throws ArgumentOutOfRangeException, also caught.
            var rHexB = realString.Substring(0, 2);
            var gHexB = realString.Substring(2, 2);
            var bHexB = realString.Substring(4, 2);

            return new Color(255, byte.Parse(rHexB, NumberStyles.HexNumber), byte.Parse(gHexB, NumberStyles.HexNumber), byte.Parse(bHexB, NumberStyles.HexNumber));
        }
        catch
        {
            return Color.Transparent;
        }
    }
}
