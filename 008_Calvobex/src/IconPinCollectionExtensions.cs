/*
 * Builds and updates icon pins on a map layer by invoking named members on the layer's Source
 * script object, with the layer Id always as the leading argument. CreateIconPinCluster packs the
 * pin's coordinates, info-window URL, styling, serialized cluster styles and behaviour flags into
 * one array and sends it to addIconPin. The remaining methods each forward a single setting or
 * action, keyed by a pin index or by the layer alone. Nothing is cached here, so each call reads
 * the collection and pin set afresh.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;
using System;

internal static class IconPinCollectionExtensions {
  internal static void CreateIconPinCluster(this ClusterableIconPinCollection collection, IconPinDisplaySet pinSet) {
    // The settings for the active DisplayMode choose the info-window URL, so changing modes has no
    // effect until this method or NotifyMemberChangedEvent is called again.
    IconPinDisplaySettings settings = pinSet.GetModeSettings(pinSet.DisplayMode);
    string url = InfoWindowBuilder.IconPinUrl(pinSet.IconPinFeature, settings);
    Array sizes = Enum.GetValues(typeof(EClusterSize));
    string[] clusterStyles = new string[sizes.Length];
    // Each cluster size's integer value is used as an index into both clusterStyles and
    // ClusterColors. The enum must therefore cover 0 to n-1 without gaps, and ClusterColors must
    // have at least n entries, or the indexing throws.
    foreach (EClusterSize size in sizes) {
      clusterStyles[(int) size] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColors[(int) size]);
    }
    // Both the array size and every slot position come from ResourceTable lookups. Slots that
    // receive no assignment below reach the script as null.
    object[] args = new object[ResourceTable.GetInt(43)];
    args[ResourceTable.GetInt(0)] = collection.Layer.Id;
    args[ResourceTable.GetInt(1)] = pinSet.IconPinFeature.Lat;
    args[ResourceTable.GetInt(3)] = pinSet.IconPinFeature.Lng;
    args[ResourceTable.GetInt(2)] = url;
    // These two zeros match the fixed pair that NotifyMemberChangedEvent sends after the URL.
    args[ResourceTable.GetInt(6)] = 0;
    args[ResourceTable.GetInt(12)] = 0;
    args[ResourceTable.GetInt(18)] = ColorConverter.ToHexString(Color.Black);
    args[ResourceTable.GetInt(14)] = MarkerDisplaySettings.KeyPrefix;
    // Appending the StringDecryptor result turns the label height into a string.
    // NotifyMemberChangedEvent passes the height as a plain number.
    args[ResourceTable.GetInt(19)] = MarkerMetrics.GetLabelHeight(EMarkerSize.Medium) + StringDecryptor.DecryptString("", 62465);
    args[ResourceTable.GetInt(31)] = StringDecryptor.DecryptString("", 62810);
    args[ResourceTable.GetInt(20)] = pinSet.IconPinFeature.Description;
    // Both arrays are turned into JSON text, so each occupies one argument slot.
    args[ResourceTable.GetInt(34)] = JsonHelper.Serialize(clusterStyles);
    args[ResourceTable.GetInt(17)] = JsonHelper.Serialize(ClusterSizeTable.SizeCodes);
    args[ResourceTable.GetInt(15)] = true;
    args[ResourceTable.GetInt(35)] = collection.Layer.ClusterInspectable;
    args[ResourceTable.GetInt(36)] = collection.Layer.ClusterClickable;
    args[ResourceTable.GetInt(37)] = pinSet.Active;
    args[ResourceTable.GetInt(38)] = pinSet.IsOutlined;
    args[ResourceTable.GetInt(39)] = pinSet.IsFilled;
    args[ResourceTable.GetInt(40)] = pinSet.IsClickable;
    args[ResourceTable.GetInt(10)] = pinSet.IsDraggable;
    args[ResourceTable.GetInt(41)] = pinSet.Opacity;
    args[ResourceTable.GetInt(42)] = pinSet.IsVisible;
    // All values reach the script in this one addIconPin call. Failures from InvokeMember are not
    // handled here.
    collection.Layer.Source.InvokeMember("addIconPin", args);
  }

  /// <summary>
  /// Each per-pin setter passes the Id, index and value to a differently named script member. For
  /// example, SetIconPinLabelFlag(c, 4, false) invokes setPinVisible(Id, 4, false).
  /// </summary>
  internal static void SetIconPinIndexFlag(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setInspectorVisible", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetIconPinIndexState(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setInspectorVisibleByAnchor", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetIconPinVisibility(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setClusterInspectorVisible", new object[] { collection.Layer.Id, index, value });
  }

  /// <summary>
  /// This applies to the whole layer, so the call carries the Id and the value but no index.
  /// </summary>
  internal static void SetIconPinBool(this ClusterableIconPinCollection collection, bool value) {
    collection.Layer.Source.InvokeMember("setClusterable", new object[] { collection.Layer.Id, value });
  }

  internal static void SetIconPinIndex(this ClusterableIconPinCollection collection, int value) {
    collection.Layer.Source.InvokeMember("setClusterSize", new object[] { collection.Layer.Id, value });
  }

  internal static void SetIconPinLabelFlag(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setPinVisible", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetIconPinIntPair(this ClusterableIconPinCollection collection, int index, int value) {
    collection.Layer.Source.InvokeMember("setPinExtend", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetIconPinHighlight(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setPinBlind", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetIconPinSelection(this ClusterableIconPinCollection collection, int index, bool value) {
    collection.Layer.Source.InvokeMember("setPinDragEnabled", new object[] { collection.Layer.Id, index, value });
  }

  /// <summary>
  /// The coordinates pass through unchanged, and nothing here validates their range.
  /// </summary>
  internal static void SetIconPinCoordinates(this ClusterableIconPinCollection collection, int index, double latitude, double longitude) {
    collection.Layer.Source.InvokeMember("setPinCoordinates", new object[] { collection.Layer.Id, index, latitude, longitude });
  }

  /// <summary>
  /// foldInspector receives only the Id and the index.
  /// </summary>
  internal static void SetIconPinLevel(this ClusterableIconPinCollection collection, int index) {
    collection.Layer.Source.InvokeMember("foldInspector", new object[] { collection.Layer.Id, index });
  }

  /// <summary>
  /// removeInspector is called with the layer Id alone, so it targets the whole layer.
  /// </summary>
  internal static void RefreshIconPinCollection(this ClusterableIconPinCollection collection) {
    collection.Layer.Source.InvokeMember("removeInspector", new object[] { collection.Layer.Id });
  }

  /// <summary>
  /// Re-sends the URL and styling for the pin at index. The script member name comes from
  /// nameof(NotifyMemberChangedEvent), so renaming this method changes the member that is invoked.
  /// </summary>
  internal static void NotifyMemberChangedEvent(this ClusterableIconPinCollection collection, int index, IconPinDisplaySet pinSet) {
    IconPinDisplaySettings settings = pinSet.GetModeSettings(pinSet.DisplayMode);
    collection.Layer.Source.InvokeMember(nameof(NotifyMemberChangedEvent), new object[] {
      collection.Layer.Id, index, InfoWindowBuilder.IconPinUrl(pinSet.IconPinFeature, settings), 0, 0,
      ColorConverter.ToHexString(Color.Black), MarkerDisplaySettings.KeyPrefix,
      MarkerMetrics.GetLabelHeight(EMarkerSize.Medium), pinSet.IconPinFeature.Description
    });
  }
}
