/*
 * Shared helpers for a WPF program. A static table maps each SiteKind value to a pair of strings
 * that are decoded once when the type first loads. Defaults reads its labels from that table.
 * Other helpers render a control to a PNG image, reverse byte ranges, build UTC dates and shorten
 * strings. Serializer writes SerializableMessage objects through one UTF-8 BinaryWriter and reads
 * them back in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

internal class Module1
{
}

#region 共用欄位

/// <summary>
/// Each subclass must read its fields back in exactly the order WriteTo wrote them, because
/// Serializer chains several messages through one stream.
/// </summary>
internal abstract class SerializableMessage
{
    internal abstract void WriteTo(System.IO.BinaryWriter bw);

    internal abstract void ReadFrom(System.IO.BinaryReader br);
}


internal static class StringTable
{
    /// <summary>
    /// Rows are indexed by the integer value of SiteKind. Column 0 holds the primary string and
    /// column 1 the secondary one.
    /// </summary>
    private static readonly object[,] entries;

    private const int px = 0;

    private const int py = 1;



    /// <summary>
    /// A kind whose integer value lies outside the table's rows makes GetPrimary and GetSecondary
    /// throw IndexOutOfRangeException.
    /// </summary>
    private static int ToIndex(SiteKind kind)
    {
        return (int)kind;
    }

    internal static string GetPrimary(SiteKind kind)
    {
        return (string)entries[ToIndex(kind), 0];
    }

    internal static string GetSecondary(SiteKind kind)
    {
        return (string)entries[ToIndex(kind), 1];
    }

    /// <summary>
    /// Runs once before first use. Each cell is decoded with its own numeric key, and any cell not
    /// assigned here stays null and is returned as null.
    /// </summary>
    static StringTable()
    {
        object[,] table = new object[4, 2];
        table[0, 0] = StringDecryptor.DecryptString("http://www.pinnacle.com/", 62782);
        table[0, 1] = StringDecryptor.DecryptString("http://www.pinnacle.com/en/soccer/", 62321);
        table[1, 0] = StringDecryptor.DecryptString("https://www.isn88.com/", 62550);
        table[1, 1] = StringDecryptor.DecryptString("https://cs.isn88.com/", 63364);
        table[2, 0] = StringDecryptor.DecryptString("http://www.188ag.com/", 59483);
        table[2, 1] = StringDecryptor.DecryptString("http://www.188ag.com/cn/sports/soccer/", 62787);
        entries = table;
    }
}
#endregion 共用欄位

internal static class Defaults
{
    #region 字串常數

    internal const string NotAvailableText = "N/A";
    internal const string NullText = "NULL";
    #endregion 字串常數

    #region 整數常數

    internal const int NoneValue = -1;
    internal const int IntervalLong = 30;
    internal const int IntervalShort = 5;
    #endregion 整數常數

    internal const SiteKind DefaultKind = SiteKind.Bet188;
    /// <summary>
    /// Reading these labels during Defaults initialization triggers StringTable's static
    /// constructor first.
    /// </summary>
    internal static readonly string PrimaryLabel = StringTable.GetPrimary(SiteKind.Bet188);
    internal static readonly string SecondaryLabel = StringTable.GetSecondary(SiteKind.Bet188);
    internal const int PaddingSmall = 20;
    internal const int PaddingLarge = 45;
    internal const int MinCount = 2;
    internal const int MaxCount = 5;
    internal const int MidCount = 15;
}

internal static class ControlExtensions
{
    /// <summary>
    /// # 轉影像
    /// </summary>
    internal static Image ToImage(this Control control)
    {
        return ControlRenderer.RenderToImage(control);
    }
}

internal static class ControlRenderer
{
    internal static Image RenderToImage(Control control)
    {
        PngBitmapEncoder encoder;
        FileStream stream;

        // ActualWidth and ActualHeight are truncated to whole pixels, so the control must already
        // be laid out for its size to be nonzero.
        RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)control.ActualWidth, (int)control.ActualHeight, 0, 0, PixelFormats.Pbgra32);
        renderBitmap.Render(control);

        encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
        // FileMode.Create overwrites the same temp file on every call. The returned Image uses the
        // in-memory frame, not this file.
        using (stream = new FileStream(Path.GetTempPath() + StringDecryptor.DecryptString("wa.png", 58742), FileMode.Create))
        {
            encoder.Save(stream);
            stream.Flush();
        }

        return new Image()
        {
            Source = encoder.Frames[0]
        };
    }
}

internal static class ByteOps
{
    /// <summary>
    /// The start and end indices are inclusive. For example, start 2 and end 5 give length 4 and
    /// half 2, which swaps 2↔5 and then 3↔4. An odd length leaves the middle byte in place, and end
    /// &lt; start performs no swaps.
    /// </summary>
    internal static void ReverseRange(byte[] array, int start, int end)
    {
        int length;
        int half;
        byte b;

        length = end - start + 1;
        half = length / 2;

        for (int i = 0; i < half; i++)
        {
            b = array[start + i];
            array[start + i] = array[start + length - 1 - i];
            array[start + length - 1 - i] = b;
        }
    }
}

internal static class DateHelpers
{
    internal static DateTime GetUtcNowSeconds()
    {
        // UtcNow is read once so that every field comes from the same instant; milliseconds are
        // set to zero.
        DateTime now = DateTime.UtcNow;

        return new DateTime(now.Year,
                            now.Month,
                            now.Day, 
                            now.Hour, 
                            now.Minute, 
                            now.Second, 
                            0, DateTimeKind.Utc);
    }

    /// <summary>
    /// # 返回1970年1月
    /// </summary>
    /// <returns></returns>
    internal static DateTime GetBaseDate()
    {
        // The result has DateTimeKind.Unspecified, unlike GetUtcNowSeconds.
        DateTime returnDateTime = new DateTime(1970, 1, 1);

        return returnDateTime;
    }

    /// <summary>
    /// Only the date part is compared, so 1970-01-01 at 13:00 also returns true.
    /// </summary>
    internal static bool IsJanuaryFirst(DateTime d)
    {
        int year = d.Year;

        if (year == 1970)
        {
            if (d.Month == 1)
            {
                return (d.Day == 1) ? true : false;
            }
        }

        return false;
    }
}

internal static class StringTrimmer
{
    internal const int MaxLength = 128;

    /// <summary>
    /// Trims, then keeps at most 5 characters, so "  abcdefg " becomes "abcde". Null or empty input
    /// is returned unchanged.
    /// </summary>
    internal static string TrimTruncate(string a)
    {
        if (!string.IsNullOrEmpty(a))
        {
            string strPass = a.Trim();
            if (strPass.Length > 5)
            {
                strPass = strPass.Substring(0, 5);
            }

            return strPass;
        }
        else
        {
            return a;
        }
    }
}

internal static class Serializer
{
    /// <summary>
    /// All messages share one stream and are written in argument order. ToArray still works after
    /// the writer has closed the MemoryStream.
    /// </summary>
    internal static byte[] SerializeMessages(params SerializableMessage[] messages)
    {
        byte[] result;

        using (MemoryStream ms = new MemoryStream())
        {
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms, new UTF8Encoding()))
            {
                foreach (SerializableMessage message in messages)
                {
                    message.WriteTo(bw);
                }
            }

            result = ms.ToArray();
        }

        return result;
    }

    internal static byte[] SerializeString(string str)
    {
        byte[] result;

        using (MemoryStream ms = new MemoryStream())
        {
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms, new UTF8Encoding()))
            {
                // Write(string) adds a length prefix, which ReadString in DeserializeString
                // consumes.
                bw.Write(str);
            }

            result = ms.ToArray();
        }

        return result;
    }

    /// <summary>
    /// The messages must match the serialized ones in count, type and order. Leftover bytes are
    /// ignored, and data that runs short makes the reads throw.
    /// </summary>
    internal static void DeserializeMessages(byte[] byArray, params SerializableMessage[] messages)
    {
        using (MemoryStream ms = new MemoryStream(byArray))
        {
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms, new UTF8Encoding()))
            {
                foreach (SerializableMessage message in messages)
                {
                    message.ReadFrom(br);
                }
            }
        }
    }

    /// <summary>
    /// On any failure, such as truncated bytes, the caller receives the exception's message text as
    /// the result instead of an exception.
    /// </summary>
    internal static string DeserializeString(byte[] byArray)
    {
        string result;

        try
        {
            using (MemoryStream ms = new MemoryStream(byArray))
            {
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms, new UTF8Encoding()))
                {
                    result = br.ReadString();
                }
            }
        }
        catch (Exception ex)
        {
            result = ex.Message;
        }

        return result;
    }
}
