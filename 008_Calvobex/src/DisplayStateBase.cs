/*
 * Holds a display mode, five flags and an opacity. Equals and GetHashCode both cover all seven
 * properties, so equal states hash alike and subclasses can build on them.
 */
using Calvobex.GoogleMap.DisplaySettings;

internal abstract class DisplayStateBase
{
    internal DisplayStateBase(DisplayModeOption displayModeOption)
    {
        this.DisplayMode = displayModeOption;
        this.IsOutlined = true;
        this.IsFilled = true;
        this.IsClickable = true;
        // New states start hidden with opacity 0, while the other four flags start true.
        this.IsVisible = false;
        this.IsDraggable = true;
        this.Opacity = 0;
    }

    internal DisplayModeOption DisplayMode { get; set; }

    internal bool IsOutlined { get; set; }

    internal bool IsFilled { get; set; }

    internal bool IsClickable { get; set; }

    internal bool IsVisible { get; set; }

    internal bool IsDraggable { get; set; }

    internal int Opacity { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as DisplayStateBase;
        return (other != null) && (this.DisplayMode == other.DisplayMode
               && this.IsOutlined == other.IsOutlined
               && this.IsFilled == other.IsFilled
               && this.IsClickable == other.IsClickable
               && this.IsVisible == other.IsVisible
               && this.IsDraggable == other.IsDraggable
               && this.Opacity == other.Opacity
        );
    }

    public override int GetHashCode()
    {
        // XOR lets flags cancel. With the defaults, the four true flags hash to 1 ^ 1 ^ 1 ^ 1 = 0,
        // and the false IsVisible and the zero opacity both hash to 0, leaving only the
        // DisplayMode hash.
        return this.DisplayMode.GetHashCode() ^ this.IsOutlined.GetHashCode() ^ this.IsFilled.GetHashCode() ^ this.IsClickable.GetHashCode() ^ this.IsVisible.GetHashCode() ^ this.IsDraggable.GetHashCode() ^ this.Opacity.GetHashCode();
    }
}
