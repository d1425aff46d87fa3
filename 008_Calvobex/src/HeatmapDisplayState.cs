/*
 * Keeps one heatmap's display state, deriving straight from DisplayStateBase. It holds a normal
 * and a highlight settings object in a two-entry array indexed by the cast DisplayModeOption.
 */
using Calvobex.GoogleMap.DisplaySettings;
using System;
using System.Linq;

internal class HeatmapDisplayState : DisplayStateBase
{
    private readonly HeatmapDisplaySettings[] m_heatmapDisplaySettingsCollection;

    internal HeatmapDisplayState(Calvobex.GoogleMap.Features.Heatmap heatmap, DisplayModeOption displayModeOption, HeatmapDisplaySettings regular, HeatmapDisplaySettings mouseHover)
        : base(displayModeOption)
    {
        this.Heatmap = heatmap;
        // New instances are filled by CopyFrom, so the array holds its own objects rather than the
        // caller's regular and mouseHover.
        this.m_heatmapDisplaySettingsCollection = new[] { new HeatmapDisplaySettings(), new HeatmapDisplaySettings() };
        this.m_heatmapDisplaySettingsCollection[(int)DisplayModeOption.Normal].CopyFrom(regular);
        this.m_heatmapDisplaySettingsCollection[(int)DisplayModeOption.Highlight].CopyFrom(mouseHover);
    }

    internal HeatmapDisplaySettings GetSettings(DisplayModeOption displayModeOption)
    {
        return this.m_heatmapDisplaySettingsCollection[(int)displayModeOption];
    }

    internal void SetSettings(DisplayModeOption displayModeOption, HeatmapDisplaySettings polygonDisplaySettings)
    {
        // Overwrites the existing instance in place instead of replacing it, so a reference
        // returned earlier by GetSettings sees the new values.
        this.m_heatmapDisplaySettingsCollection[(int)displayModeOption].CopyFrom(polygonDisplaySettings);
    }

    internal Calvobex.GoogleMap.Features.Heatmap Heatmap { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as HeatmapDisplayState;
        // Equality needs the same base flags, an equal Heatmap, and pairwise-equal settings in the
        // same order.
        return (other != null) && (base.Equals(obj) && this.Heatmap.Equals(other.Heatmap) && this.m_heatmapDisplaySettingsCollection.SequenceEqual(other.m_heatmapDisplaySettingsCollection));
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ this.Heatmap.GetHashCode() ^ this.m_heatmapDisplaySettingsCollection.ContentHashCode();
    }
}
