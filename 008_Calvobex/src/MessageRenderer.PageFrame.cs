using System.Text;

internal static partial class MessageRenderer
{
    /// <summary>
    /// Opens the HTML page that carries a message for the map's browser.
    /// </summary>
    private static void AppendHeader(StringBuilder b)
    {
        b.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>");
    }

    /// <summary>
    /// Closes the page opened by AppendHeader.
    /// </summary>
    private static void AppendFooter(StringBuilder b)
    {
        b.Append("</body></html>");
    }
}
