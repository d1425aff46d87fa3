/*
 * Keeps one circle's display state: the inherited flags plus two settings objects, one for the
 * normal mode and one for the highlight (mouse hover) mode. Both are stored in an array indexed by
 * the integer value of DisplayModeOption.
 */
using Calvobex.GoogleMap.DisplaySettings;
using System;
using System.Linq;

internal class CircleDisplayState : FeatureDisplayBase
{
    /// <summary>
    /// Always has two entries, so indexing needs Normal and Highlight to cast to 0 and 1, and any
    /// other mode throws IndexOutOfRangeException.
    /// </summary>
    private readonly CircleDisplaySettings[] m_circleDisplaySettingsCollection;

    internal CircleDisplayState(Calvobex.GoogleMap.Features.Circle circle, DisplayModeOption displayModeOption, CircleDisplaySettings regular, CircleDisplaySettings mouseHover)
        : base(displayModeOption)
    {
        this.Circle = circle;
        // Fresh instances are filled by CopyFrom, so the array never holds the caller's regular or
        // mouseHover objects.
        this.m_circleDisplaySettingsCollection = new[] { new CircleDisplaySettings(), new CircleDisplaySettings() };
        this.m_circleDisplaySettingsCollection[(int)DisplayModeOption.Normal].CopyFrom(regular);
        this.m_circleDisplaySettingsCollection[(int)DisplayModeOption.Highlight].CopyFrom(mouseHover);
    }

    internal CircleDisplaySettings GetSettings(DisplayModeOption displayModeOption)
    {
        // Returns the stored instance, so changes made through it alter this state and its
        // equality.
        return this.m_circleDisplaySettingsCollection[(int)displayModeOption];
    }

    internal void SetSettings(DisplayModeOption displayModeOption, CircleDisplaySettings circleDisplaySettings)
    {
        this.m_circleDisplaySettingsCollection[(int)displayModeOption].CopyFrom(circleDisplaySettings);
    }

    internal Calvobex.GoogleMap.Features.Circle Circle { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as CircleDisplayState;
        return (other != null) && (base.Equals(obj) && this.Circle.Equals(other.Circle) && this.m_circleDisplaySettingsCollection.SequenceEqual(other.m_circleDisplaySettingsCollection));
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ this.Circle.GetHashCode() ^ this.m_circleDisplaySettingsCollection.ContentHashCode();
    }
}
