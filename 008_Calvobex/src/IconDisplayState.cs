/*
 * Keeps one icon's display state on top of PinDisplayBase. It holds a normal and a highlight
 * settings object in a two-entry array indexed by the cast DisplayModeOption, read through
 * GetSettings and overwritten through SetSettings.
 */
using Calvobex.GoogleMap.DisplaySettings;
using System;
using System.Linq;

internal class IconDisplayState : PinDisplayBase
{
    private readonly IconDisplaySettings[] m_iconDisplaySettingsSettings;

    internal IconDisplayState(Calvobex.GoogleMap.Features.Icon icon, DisplayModeOption displayModeOption, IconDisplaySettings regular, IconDisplaySettings mouseHover)
        : base(displayModeOption)
    {
        this.Icon = icon;
        this.m_iconDisplaySettingsSettings = new[] { new IconDisplaySettings(), new IconDisplaySettings() };
        this.m_iconDisplaySettingsSettings[(int)DisplayModeOption.Normal].CopyFrom(regular);
        this.m_iconDisplaySettingsSettings[(int)DisplayModeOption.Highlight].CopyFrom(mouseHover);
    }

    internal IconDisplaySettings GetSettings(DisplayModeOption displayModeOption)
    {
        // Any mode that casts to a value outside 0 and 1 throws IndexOutOfRangeException.
        return this.m_iconDisplaySettingsSettings[(int)displayModeOption];
    }

    internal void SetSettings(DisplayModeOption displayModeOption, IconDisplaySettings iconDisplaySettings)
    {
        this.m_iconDisplaySettingsSettings[(int) displayModeOption].CopyFrom(iconDisplaySettings);
    }

    internal Calvobex.GoogleMap.Features.Icon Icon { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as IconDisplayState;
        // SequenceEqual compares the two settings arrays element by element, using the settings'
        // own Equals.
        return (other != null) && (base.Equals(obj) && this.Icon.Equals(other.Icon) && this.m_iconDisplaySettingsSettings.SequenceEqual(other.m_iconDisplaySettingsSettings));
    }

    public override int GetHashCode()
    {
        // Hashes the same parts Equals compares, combined with XOR, so equal states give equal
        // hashes.
        return base.GetHashCode() ^ this.Icon.GetHashCode() ^ this.m_iconDisplaySettingsSettings.ContentHashCode();
    }
}
