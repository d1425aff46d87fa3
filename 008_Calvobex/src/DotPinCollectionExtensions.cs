/*
 * Builds and updates dot pins on a map layer by calling named members on the layer's Host script
 * object, with the layer Id always as the first argument. CreateDotPinCluster gathers the pin's
 * position, info-window URL, styling, cluster image paths and behaviour flags into one argument
 * array for addDotPin. The other methods each forward one setting or action, either for a pin
 * index or for the whole layer. No state is kept here, so every call reads the layer and pin set
 * as they are at call time.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;
using System;

internal static class DotPinCollectionExtensions {
  internal static void CreateDotPinCluster(this ClusterableDotPinCollection collection, DotPinDisplaySet pinSet) {
    // The settings for the pin set's current DisplayMode choose the info-window URL, so a mode
    // change shows up only when this method or RefreshDotPin runs again.
    DotPinDisplaySettings settings = pinSet.GetModeSettings(pinSet.DisplayMode);
    string url = InfoWindowBuilder.DotPinUrl(pinSet.DotPinFeature, settings);
    // Each EClusterSize value is stored at the position equal to its integer value. The enum is
    // therefore expected to run from 0 to n-1, because a gap or a negative value would index
    // outside clusterStyles and throw. ClusterColors must also hold at least that many entries.
    Array sizes = Enum.GetValues(typeof(EClusterSize));
    string[] clusterStyles = new string[sizes.Length];
    foreach (EClusterSize size in sizes) {
      clusterStyles[(int) size] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColors[(int) size]);
    }
    // The array length and each argument's position are read from ResourceTable instead of being
    // written in order. Any slot not assigned below is passed as null.
    object[] args = new object[ResourceTable.GetInt(43)];
    args[ResourceTable.GetInt(0)] = collection.Layer.Id;
    args[ResourceTable.GetInt(1)] = pinSet.DotPinFeature.Lat;
    args[ResourceTable.GetInt(3)] = pinSet.DotPinFeature.Lng;
    args[ResourceTable.GetInt(2)] = url;
    // These two literal zeros are also sent by RefreshDotPin, right after the URL.
    args[ResourceTable.GetInt(6)] = 0;
    args[ResourceTable.GetInt(12)] = 0;
    args[ResourceTable.GetInt(18)] = ColorConverter.ToHexString(Color.Black);
    args[ResourceTable.GetInt(14)] = MarkerDisplaySettings.KeyPrefix;
    // A string from StringDecryptor is appended to the label height, so this slot carries text.
    // RefreshDotPin sends the bare height instead.
    args[ResourceTable.GetInt(19)] = MarkerMetrics.GetLabelHeight(EMarkerSize.Medium) + StringDecryptor.DecryptString("", 59063);
    args[ResourceTable.GetInt(31)] = StringDecryptor.DecryptString("", 60209);
    args[ResourceTable.GetInt(20)] = pinSet.DotPinFeature.Description;
    // The cluster image paths and size codes are serialized to JSON, so each array goes across as
    // a single string argument.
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
    // Every value reaches the script in this one addDotPin call, and any exception from
    // InvokeMember propagates to the caller.
    collection.Layer.Host.InvokeMember("addDotPin", args);
  }

  /// <summary>
  /// The per-pin setters send the layer Id, pin index and value to a script member whose name
  /// differs from the C# method. For example, SetDotPinIndexFlag(c, 2, true) calls
  /// setInspectorVisible(Id, 2, true).
  /// </summary>
  internal static void SetDotPinIndexFlag(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setInspectorVisible", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetDotPinIndexState(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setInspectorVisibleByAnchor", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetDotPinVisibility(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setClusterInspectorVisible", new object[] { collection.Layer.Id, index, value });
  }

  /// <summary>
  /// This is a layer-wide setting: only the Id and the value are sent, with no pin index.
  /// </summary>
  internal static void SetDotPinBool(this ClusterableDotPinCollection collection, bool value) {
    collection.Layer.Host.InvokeMember("setClusterable", new object[] { collection.Layer.Id, value });
  }

  internal static void SetDotPinIndex(this ClusterableDotPinCollection collection, int value) {
    collection.Layer.Host.InvokeMember("setClusterSize", new object[] { collection.Layer.Id, value });
  }

  internal static void SetDotPinLabelFlag(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setPinVisible", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetDotPinIntPair(this ClusterableDotPinCollection collection, int index, int value) {
    collection.Layer.Host.InvokeMember("setPinExtend", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetDotPinHighlight(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setPinBlind", new object[] { collection.Layer.Id, index, value });
  }

  internal static void SetDotPinSelection(this ClusterableDotPinCollection collection, int index, bool value) {
    collection.Layer.Host.InvokeMember("setPinDragEnabled", new object[] { collection.Layer.Id, index, value });
  }

  /// <summary>
  /// Latitude and longitude are forwarded as given, with no range check on this side.
  /// </summary>
  internal static void SetDotPinCoordinates(this ClusterableDotPinCollection collection, int index, double latitude, double longitude) {
    collection.Layer.Host.InvokeMember("setPinCoordinates", new object[] { collection.Layer.Id, index, latitude, longitude });
  }

  /// <summary>
  /// Only the Id and index are sent to foldInspector, with no value argument.
  /// </summary>
  internal static void SetDotPinLevel(this ClusterableDotPinCollection collection, int index) {
    collection.Layer.Host.InvokeMember("foldInspector", new object[] { collection.Layer.Id, index });
  }

  /// <summary>
  /// Calls removeInspector with just the layer Id, so it acts on the whole layer rather than on one
  /// pin.
  /// </summary>
  internal static void RefreshDotPinCollection(this ClusterableDotPinCollection collection) {
    collection.Layer.Host.InvokeMember("removeInspector", new object[] { collection.Layer.Id });
  }

  /// <summary>
  /// Re-sends the URL and styling for an existing index. The script member is named through
  /// nameof(RefreshDotPin), so renaming this method also changes which script member is called.
  /// </summary>
  internal static void RefreshDotPin(this ClusterableDotPinCollection collection, int index, DotPinDisplaySet pinSet) {
    DotPinDisplaySettings settings = pinSet.GetModeSettings(pinSet.DisplayMode);
    collection.Layer.Host.InvokeMember(nameof(RefreshDotPin), new object[] {
      collection.Layer.Id, index, InfoWindowBuilder.DotPinUrl(pinSet.DotPinFeature, settings), 0, 0,
      ColorConverter.ToHexString(Color.Black), MarkerDisplaySettings.KeyPrefix,
      MarkerMetrics.GetLabelHeight(EMarkerSize.Medium), pinSet.DotPinFeature.Description
    });
  }
}
