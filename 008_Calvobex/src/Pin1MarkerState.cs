/// <summary>
/// Holds a Pin1 feature and an array of Pin1DisplaySettings with one slot per display mode, and
/// hands the starting mode to the base class. The constructor fills two slots with instances it
/// creates itself, loaded through CopyFrom. The getter and setter index the array by the mode's
/// integer value. Equals compares the base state, then the feature, then every slot in order.
/// </summary>
internal class Pin1MarkerState : PinDisplayBase {
    private Calvobex.GoogleMap.Features.Markers.Pins.Pin1 feature;
    /// <summary>
    /// Readonly fixes only the array reference; the slot objects are changed in place by
    /// SetDisplaySettings.
    /// </summary>
    private readonly Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings[] displaySettings;
    internal Calvobex.GoogleMap.Features.Markers.Pins.Pin1 Feature {
        get {
            return feature;
        }
        set {
            feature = value;
        }
    }
    internal Pin1MarkerState(Calvobex.GoogleMap.Features.Markers.Pins.Pin1 pin, Calvobex.GoogleMap.DisplaySettings.DisplayModeOption displayMode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings primarySettings, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings secondarySettings) : base(displayMode) {
        Feature = pin;
        // The array length and both slot indices come from ResourceTable, so a mode whose integer
        // value is at or past that length throws IndexOutOfRangeException on access.
        Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings[] settings = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings[ResourceTable.GetInt(3)];
        settings[ResourceTable.GetInt(0)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings();
        settings[ResourceTable.GetInt(1)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings();
        displaySettings = settings;
        // The slots hold the instances created above, never the argument objects.
        displaySettings[ResourceTable.GetInt(0)].CopyFrom(primarySettings);
        displaySettings[ResourceTable.GetInt(1)].CopyFrom(secondarySettings);
    }
    internal Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings GetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode) {
        // Returns the stored instance itself, so a caller's edits change this state and its
        // equality.
        return displaySettings[(int)mode];
    }
    internal void SetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings settings) {
        // Fills the existing slot object instead of swapping it, so references handed out earlier
        // stay attached.
        displaySettings[(int)mode].CopyFrom(settings);
    }
    public override bool Equals(object obj) {
        Pin1MarkerState other = obj as Pin1MarkerState;
        if (other == null) {
            return ResourceTable.GetInt(0) != 0;
        }
        // Feature must be non-null here, since its Equals is called directly; SequenceEqual then
        // compares slot by slot with each settings object's Equals.
        if (base.Equals(obj) && Feature.Equals(other.Feature)) {
            return System.Linq.Enumerable.SequenceEqual(displaySettings, other.displaySettings);
        }
        return ResourceTable.GetInt(0) != 0;
    }
    public override int GetHashCode() {
        int hash = base.GetHashCode() ^ Feature.GetHashCode();
        foreach (Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings slot in displaySettings) {
            hash ^= slot == null ? 0 : slot.GetHashCode();
        }
        return hash;
    }
}
