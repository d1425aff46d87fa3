/// <summary>
/// Holds a Pin2 feature and a per-display-mode array of Pin2DisplaySettings, and passes the
/// starting mode to the base class. The constructor fills two slots with new instances loaded
/// through CopyFrom from the given primary and secondary settings. Reads and writes go straight to
/// the array slot for a mode's integer value. Equality needs a matching base state, an equal
/// feature and equal settings in every slot.
/// </summary>
internal class Pin2MarkerState : PinDisplayBase {
    private Calvobex.GoogleMap.Features.Markers.Pins.Pin2 feature;
    /// <summary>
    /// Only the reference is readonly; SetDisplaySettings still changes the slot objects' contents.
    /// </summary>
    private readonly Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings[] displaySettings;
    internal Calvobex.GoogleMap.Features.Markers.Pins.Pin2 Feature {
        get {
            return feature;
        }
        set {
            feature = value;
        }
    }
    internal Pin2MarkerState(Calvobex.GoogleMap.Features.Markers.Pins.Pin2 pin, Calvobex.GoogleMap.DisplaySettings.DisplayModeOption displayMode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings primarySettings, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings secondarySettings) : base(displayMode) {
        Feature = pin;
        // ResourceTable supplies the length and the two indices, so any mode cast to an int
        // outside that length throws IndexOutOfRangeException.
        Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings[] settings = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings[ResourceTable.GetInt(3)];
        settings[ResourceTable.GetInt(0)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings();
        settings[ResourceTable.GetInt(1)] = new Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings();
        displaySettings = settings;
        // The caller's settings objects are read here but never stored in the array.
        displaySettings[ResourceTable.GetInt(0)].CopyFrom(primarySettings);
        displaySettings[ResourceTable.GetInt(1)].CopyFrom(secondarySettings);
    }
    internal Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings GetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode) {
        // No copy is made; changing the returned object changes this state.
        return displaySettings[(int)mode];
    }
    internal void SetDisplaySettings(Calvobex.GoogleMap.DisplaySettings.DisplayModeOption mode, Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings settings) {
        // The slot object stays the same, so earlier references from GetDisplaySettings see the
        // new contents.
        displaySettings[(int)mode].CopyFrom(settings);
    }
    public override bool Equals(object obj) {
        Pin2MarkerState other = obj as Pin2MarkerState;
        if (other == null) {
            return ResourceTable.GetInt(0) != 0;
        }
        // The base comparison runs first. A null Feature would throw here because Equals is called
        // on it. The slots are then compared in order by SequenceEqual.
        if (base.Equals(obj) && Feature.Equals(other.Feature)) {
            return System.Linq.Enumerable.SequenceEqual(displaySettings, other.displaySettings);
        }
        return ResourceTable.GetInt(0) != 0;
    }
    public override int GetHashCode() {
        return base.GetHashCode() ^ Feature.GetHashCode() ^ System.Linq.Enumerable.Aggregate(displaySettings, 17, (hash, slot) => unchecked(hash * 31 + (slot == null ? 0 : slot.GetHashCode())));
    }
}
