/*
 * Keeps one polygon's display state: the inherited flags plus normal and highlight settings, held
 * in instances it creates in a two-entry array indexed by the cast DisplayModeOption. Callers read
 * a mode's settings with GetSettings and overwrite them with SetSettings.
 */
using Calvobex.GoogleMap.DisplaySettings;
using System;
using System.Linq;

internal class PolygonDisplayState : FeatureDisplayBase
{
    private readonly PolygonDisplaySettings[] m_polygonDisplaySettingsCollection;

    internal PolygonDisplayState(Calvobex.GoogleMap.Features.Polygon polygon, DisplayModeOption displayModeOption, PolygonDisplaySettings regular, PolygonDisplaySettings mouseHover)
        : base(displayModeOption)
    {
        this.Polygon = polygon;
        this.m_polygonDisplaySettingsCollection = new[] { new PolygonDisplaySettings(), new PolygonDisplaySettings() };
        this.m_polygonDisplaySettingsCollection[(int)DisplayModeOption.Normal].CopyFrom(regular);
        this.m_polygonDisplaySettingsCollection[(int)DisplayModeOption.Highlight].CopyFrom(mouseHover);
    }

    internal PolygonDisplaySettings GetSettings(DisplayModeOption displayModeOption)
    {
        // The returned object is the live stored one, not a copy, so mutating it changes this
        // state.
        return this.m_polygonDisplaySettingsCollection[(int)displayModeOption];
    }

    internal void SetSettings(DisplayModeOption displayModeOption, PolygonDisplaySettings polygonDisplaySettings)
    {
        // Copying into the existing entry keeps both array slots non-null and keeps earlier
        // GetSettings references current.
        this.m_polygonDisplaySettingsCollection[(int)displayModeOption].CopyFrom(polygonDisplaySettings);
    }

    internal Calvobex.GoogleMap.Features.Polygon Polygon { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as PolygonDisplayState;
        return (other != null) && (base.Equals(obj) && this.Polygon.Equals(other.Polygon) && this.m_polygonDisplaySettingsCollection.SequenceEqual(other.m_polygonDisplaySettingsCollection));
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ this.Polygon.GetHashCode() ^ this.m_polygonDisplaySettingsCollection.ContentHashCode();
    }
}
