/// <summary>
/// Extension methods that format a byte or an int with ToString, using a format string obtained
/// from StringDecryptor.DecryptString.
/// </summary>
internal static class FormattingExtensions
{
    internal static string FormatByte(this byte value)
    {
        return value.ToString(StringDecryptor.DecryptString("", 62136));
    }

    internal static string FormatInt(this int value)
    {
        return value.ToString(StringDecryptor.DecryptString("", 61335));
    }
}
