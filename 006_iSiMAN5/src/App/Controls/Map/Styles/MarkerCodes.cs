/*
 * Names for the integer codes that the marker settings store (Settings.MapTreeMarkers*,
 * MapTreeWorkTag*, GMTreeMarkersLabelPosition) and the marker styles and renderers compare.
 */
namespace iSiMAN5.App.Controls.Map
{
    internal static class TreeLabelPosition
    {
        public const int Left = 0, Top = 1, Right = 2, Bottom = 3;
    }

    internal static class TagLabelPosition
    {
        public const int Left = 0, Top = 1, Right = 2, Bottom = 3;
    }

    internal static class MarkerLabelPosition
    {
        public const int Top = 1, Bottom = 3;
    }

    internal static class TreeLabelVisibility
    {
        public const int Hidden = 0, Visible = 1, Selected = 2, Filtered = 3;
    }

    internal static class TagLabelVisibilityFlag
    {
        public const int Hide = 0, Show = 1, ShowSelected = 2;
    }

    internal static class TagVisibilityMode
    {
        public const int Show = 0, ShowSelected = 1, Hide = 2;
    }
}
