/// <summary>
/// Holds a Pin3 feature together with an array of Pin3DisplaySettings indexed by display mode, and
/// gives the starting mode to the base class. The constructor fills two slots with new instances
/// copied through CopyFrom from the primary and secondary settings. GetDisplaySettings and
/// SetDisplaySettings use the mode's integer value as the index. Equals requires equal base state,
/// an equal feature and pairwise-equal slots.
/// </summary>
internal class Pin3MarkerState : PinDisplayBase {
    private Calvobex.GoogleMap.Features.Markers.Pins.Pin3 feature;
    /// <summary>
    /// The array is never replaced, but SetDisplaySettings rewrites what its slots hold.
    /// </summary>
    private readonly Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings[] displaySettings;
    internal Calvobex.GoogleMap.Features.Markers.Pins.Pin3 Feature {
        get {
            return feature;
        }
        set {
            feature = value;
        }
    }
    internal Pin3MarkerState(Calvobex.GoogleMap.Features.Markers.Pins.Pin3 pin, Calvobex.GoogleMap.DisplaySettings.DisplayModeOption displayMode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings primarySettings, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings secondarySettings) : base(displayMode) {
        Feature = pin;
        // Length and slot indices both come from ResourceTable; GetDisplaySettings throws
        // IndexOutOfRangeException for a mode cast beyond that length.
        Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings[] settings = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings[ResourceTable.GetInt(3)];
        settings[ResourceTable.GetInt(0)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings();
        settings[ResourceTable.GetInt(1)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings();
        displaySettings = settings;
        // The array keeps the instances created above, with contents loaded from the arguments.
        displaySettings[ResourceTable.GetInt(0)].CopyFrom(primarySettings);
        displaySettings[ResourceTable.GetInt(1)].CopyFrom(secondarySettings);
    }
    internal Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings GetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode) {
        // Returns the live slot object, so a caller's changes alter this state's equality.
        return displaySettings[(int)mode];
    }
    internal void SetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin3DisplaySettings settings) {
        // Updates the slot object in place, keeping any references already handed out valid.
        displaySettings[(int)mode].CopyFrom(settings);
    }
    public override bool Equals(object obj) {
        Pin3MarkerState other = obj as Pin3MarkerState;
        if (other == null) {
            return ResourceTable.GetInt(0) != 0;
        }
        // Feature must be non-null because its Equals is called directly. Only after both checks
        // pass does SequenceEqual compare each slot pair.
        if (base.Equals(obj) && Feature.Equals(other.Feature)) {
            return System.Linq.Enumerable.SequenceEqual(displaySettings, other.displaySettings);
        }
        return ResourceTable.GetInt(0) != 0;
    }
    public override int GetHashCode() {
        return base.GetHashCode() ^ Feature.GetHashCode() ^ System.Linq.Enumerable.Aggregate(displaySettings, 0, (h, s) => h * 31 + (s == null ? 0 : s.GetHashCode()));
    }
}
