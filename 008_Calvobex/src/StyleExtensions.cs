/*
 * Copies Option from another style of the same type onto an existing style, and silently does
 * nothing when the source is null or of another type.
 */
using Calvobex.GoogleMap.Styles;

internal static class StyleExtensions
{
    internal static void CopyOptionFrom(this LineArrowStyle style, object obj)
    {
        if (!(obj is LineArrowStyle lineArrowStyle)) return;

        style.Option = lineArrowStyle.Option;
    }

    internal static void CopyOptionFrom(this LineDashStyle style, object obj)
    {
        if (!(obj is LineDashStyle lineDashStyle)) return;

        style.Option = lineDashStyle.Option;
    }
}
