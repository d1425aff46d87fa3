/*
 * Holds one pin marker collection and one cluster collection for a map owner, with layer-wide
 * switches that are copied onto every item. Each switch setter returns early if the value is
 * unchanged; otherwise it stores the value and walks the marker collection by index, pushing the
 * value to each marker. Cluster switches go to the cluster collection in a single call. Marker
 * styles live in two fixed settings objects that are overwritten in place, and cluster fill colors
 * live in two arrays indexed by cluster size. The constructor must build both collections before
 * the marker switch setters run, because those setters loop over MarkerCollection.
 */
using System;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    /// <summary>
    /// Created only through the internal constructor. Owner, Id and FeatureLayerType have private
    /// setters and are assigned only there, so they stay fixed for the layer's lifetime.
    /// </summary>
    public sealed class ClusterablePin3Layer : IFeatureLayer
    {
	    #region Private member variables...

	    private bool clusterClickable;
	    private bool clusterInspectable;
	    private bool showMarkerDescription;
	    private bool markerInspectable;
	    private bool markerClickable;
	    private bool markerDoubleClickable;
	    private bool markerDraggable;
	    private bool visible;
	    private int zIndex = 0;
	    /// <summary>
	    /// Readonly: the MarkerDisplaySettings setter copies replacement styles into this instance,
	    /// so the reference held here never changes.
	    /// </summary>
	    private readonly Pin3DisplaySettings markerDisplaySettings;
	    private readonly Pin3DisplaySettings markerHighlightDisplaySettings;
	    private BridgeBase owner;
	    private EFeatureLayerType featureLayerType;
	    private string id;
	    private string displayName;
	    /// <summary>
	    /// Holds one entry per EClusterSize value, stored at index (int)size; the highlight array
	    /// below uses the same layout.
	    /// </summary>
	    private ClusterDisplaySettings[] clusterColors;
	    private ClusterDisplaySettings[] clusterHighlightColors;
	    private ClusterablePin3Collection markerCollection;
	    private ClusterablePin3ClusterCollection clusterCollection;
	    private object tag;

	    #endregion

	    #region Public Properties...

	    internal BridgeBase Owner
	    {
		    get => owner;
		    private set => owner = value;
	    }

	    /// <summary>
	    /// 레이어타입을 구한다.
	    /// </summary>
	    public EFeatureLayerType FeatureLayerType
	    {
		    get => featureLayerType;
		    private set => featureLayerType = value;
	    }

	    /// <summary>
	    /// 아이디
	    /// </summary>
	    public string Id
	    {
		    get => id;
		    private set => id = value;
	    }

	    /// <summary>
	    /// 레이어 디스플레이명
	    /// </summary>
	    public string DisplayName
        {
	        get => displayName;
	        set => displayName = value;
        }

	    /// <summary>
	    /// 마커클러스터 디스플레이세팅
	    /// </summary>
	    internal ClusterDisplaySettings[] ClusterColors
	    {
		    get => clusterColors;
		    private set => clusterColors = value;
	    }

	    /// <summary>
	    /// 마커클러스터 하이라이트디스플레이 세팅
	    /// </summary>
	    internal ClusterDisplaySettings[] ClusterHighlightColors
	    {
		    get => clusterHighlightColors;
		    private set => clusterHighlightColors = value;
	    }

	    /// <summary>
	    /// 마커 디스플레이 설정을 구한다.
	    /// </summary>
	    public Pin3DisplaySettings MarkerDisplaySettings
        {
	        get => markerDisplaySettings;
	        // A null value is ignored. Otherwise its values are copied into the existing settings
	        // object, which is then applied as the default-mode style to every marker from index 0
	        // to Count - 1.
	        set
	        {
		        if (value == null) return;

		        markerDisplaySettings.CopyFrom(value);

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, markerDisplaySettings);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 하이라이트 디스플레이 설정을 구한다.
	    /// </summary>
	    public Pin3DisplaySettings MarkerHighlightDisplaySettings
        {
	        get => markerHighlightDisplaySettings;
	        // Same as MarkerDisplaySettings, but the copied style is applied in inspect mode.
	        set
	        {
		        if (value == null) return;

		        markerHighlightDisplaySettings.CopyFrom(value);

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, markerHighlightDisplaySettings);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 컬렉션을 구한다.
	    /// </summary>
	    public ClusterablePin3Collection MarkerCollection
	    {
		    get => markerCollection;
		    private set => markerCollection = value;
	    }

	    /// <summary>
	    /// 클러스터 컬렉션을 구한다.
	    /// </summary>
	    public ClusterablePin3ClusterCollection ClusterCollection
	    {
		    get => clusterCollection;
		    private set => clusterCollection = value;
	    }

	    /// <summary>
	    /// Tag 정보를 읽거나 설정한다.
	    /// </summary>
	    public object Tag
	    {
		    get => tag;
		    set => tag = value;
	    }

	    #endregion

	    #region Constructor...

	    /// <summary>
	    /// 생성자 ...
	    /// </summary>
	    internal ClusterablePin3Layer(BridgeBase mapControl, string id, object tag = null)
	    {
		    Owner = mapControl;
		    Id = id;
		    // DisplayName starts as the id; it is the only one of the two that can be changed
		    // later.
		    DisplayName = id;
		    FeatureLayerType = EFeatureLayerType.ClusterablePin3;

		    // The arrays are sized by the number of enum values but filled by casting each value
		    // to int. This requires EClusterSize values to run from 0 to Length - 1 without gaps;
		    // for example, three sizes 0, 1 and 2 give arrays of length 3 with every slot filled.
		    var clusterSizes = Enum.GetValues(typeof(EClusterSize));
			ClusterColors = new ClusterDisplaySettings[clusterSizes.Length];
			ClusterHighlightColors = new ClusterDisplaySettings[clusterSizes.Length];

			foreach (EClusterSize item in clusterSizes)
            {
				ClusterColors[(int)item] = new ClusterDisplaySettings
				{
					ClusterSize = item,
					FillColor = ClusterSizeTable.GetColor(item)
				};

				// Every size starts with the same highlight color, while each default color comes
				// from ClusterSizeTable per size.
				ClusterHighlightColors[(int)item] = new ClusterDisplaySettings
				{
					ClusterSize = item,
					FillColor = ClusterSizeTable.DefaultColor
				};
			}

			clusterClickable = true;
		    ClusterCollection = new ClusterablePin3ClusterCollection(this);

		    clusterInspectable = true;

		    showMarkerDescription = true;

		    markerDisplaySettings = new Pin3DisplaySettings();
		    markerHighlightDisplaySettings = new Pin3DisplaySettings { FillColor = Calvobex.GoogleMap.DisplaySettings.Color.LightBlue };

		    // Built before the Marker* properties below are set, because their setters loop over
		    // MarkerCollection.
		    MarkerCollection = new ClusterablePin3Collection(this);

		    // Set through the property rather than the field. The field starts false, so setting
		    // true passes the equality check and reaches any markers the new collection holds.
		    // markerDraggable is left at false.
		    MarkerInspectable = true;

		    MarkerClickable = true;

		    MarkerDoubleClickable = true;

		    visible = true;

		    Tag = tag;
	    }

	    #endregion

	    #region Clusterable Properties...

	    /// <summary>
	    /// 클러스터 배경색
	    /// </summary>
	    public void SetClusterColor(EClusterSize size, Calvobex.GoogleMap.DisplaySettings.Color color)
        {
            // When the color is already set, there is nothing to refresh, so the method returns
            // early.
            if (ClusterColors[(int) size].FillColor.Equals(color))
            {
                return;
            }

            ClusterColors[(int)size].FillColor = color;
            Pin3ClusterExtensions.RefreshPin3ClusterLabels(ClusterCollection);

            // Only clusters of this size currently shown in default mode are redrawn. Clusters in
            // inspect mode keep their highlight color and are skipped.
            for (var i = 0; i < ClusterCollection.Count; i += 1)
            {
                if (Pin3ClusterExtensions.GetPin3ClusterSize(ClusterCollection, i) != size) continue;

                var displayMode = ClusterCollection.GetDisplayMode(i);

                if (displayMode != DisplayModeOption.Normal) continue;

                ClusterCollection.ApplyDisplayMode(i, displayMode, size);
            }
        }

	    /// <summary>
	    /// 하이라이트 클러스터 배경색 처리한다.
	    /// </summary>
	    public void SetClusterHighlightColor(EClusterSize size, Calvobex.GoogleMap.DisplaySettings.Color color)
        {
            if (ClusterHighlightColors[(int) size].FillColor.Equals(color))
            {
                return;
            }

            ClusterHighlightColors[(int) size].FillColor = color;

            // Mirrors SetClusterColor: only clusters of this size currently in inspect mode are
            // redrawn.
            for (var i = 0; i < ClusterCollection.Count; i += 1)
            {
                if (Pin3ClusterExtensions.GetPin3ClusterSize(ClusterCollection, i) != size) continue;

                var displayMode = ClusterCollection.GetDisplayMode(i);

                if (displayMode != DisplayModeOption.Highlight) continue;

                ClusterCollection.ApplyDisplayMode(i, displayMode, size);
            }
        }

	    /// <summary>
	    /// 클러스터 클릭처리
	    /// </summary>
	    public bool ClusterClickable
        {
	        get => clusterClickable;
	        set
	        {
		        // The new value goes to the cluster collection in one call, and only when it
		        // differs from the stored value.
		        if (clusterClickable == value)
		        {
			        return;
		        }

		        clusterClickable = value;
		        ClusterCollection.ApplyVisibility(clusterClickable);
	        }
        }

	    /// <summary>
	    /// 클러스터 클릭여부를 구한다.
	    /// </summary>
	    public bool ClusterInspectable
        {
	        get => clusterInspectable;
	        set
	        {
		        if (clusterInspectable == value)
		        {
			        return;
		        }

		        clusterInspectable = value;
		        // Passed to the cluster collection as a single call, not per cluster.
		        ClusterCollection.SetClusterLabels(clusterInspectable);
	        }
        }

	    /// <summary>
	    /// 타이틀을 디스플레이 여부 정보를 구한다.
	    /// </summary>
	    public bool ShowMarkerDescription
        {
	        get => showMarkerDescription;
	        set
	        {
		        // An unchanged value returns early, so repeated sets with the same value do not
		        // loop over every marker. The other marker switches below follow the same pattern.
		        if (showMarkerDescription == value)
		        {
			        return;
		        }

		        showMarkerDescription = value;

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetShowDescription(i, showMarkerDescription);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 클릭여부를 구한다.
	    /// </summary>
	    public bool MarkerInspectable
        {
	        get => markerInspectable;
	        set
	        {
		        if (markerInspectable == value)
		        {
			        return;
		        }

		        markerInspectable = value;

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetInspectable(i, markerInspectable);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 클릭 (마우스 다운시 클릭 발생)
	    /// </summary>
	    public bool MarkerClickable
        {
	        get => markerClickable;
	        set
	        {
		        if (markerClickable == value)
		        {
			        return;
		        }

		        markerClickable = value;

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetClickable(i, markerClickable);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 더블클릭 여부 (마우스 다운시 더블클릭 발생)
	    /// </summary>
	    public bool MarkerDoubleClickable
        {
	        get => markerDoubleClickable;
	        set
	        {
		        if (markerDoubleClickable == value)
		        {
			        return;
		        }

		        markerDoubleClickable = value;

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetDoubleClickable(i, markerDoubleClickable);
		        }
	        }
        }

	    /// <summary>
	    /// 마커 드래그 여부
	    /// </summary>
	    public bool MarkerDraggable
        {
	        get => markerDraggable;
	        set
	        {
		        if (markerDraggable == value)
		        {
			        return;
		        }

		        markerDraggable = value;

		        for (var i = 0; i < MarkerCollection.Count; i += 1)
		        {
			        MarkerCollection.SetDraggable(i, markerDraggable);
		        }
	        }
        }

	    /// <summary>
	    /// 비주얼 처리한다.
	    /// </summary>
	    public bool Visible
        {
	        get => visible;

		    set
		    {
			    if (visible == value) return;

			    visible = value;

                // With no markers the call is skipped, but the stored flag has already changed, so
                // reads see the new value. This setter does not touch clusters.
                if (MarkerCollection.Count <= 0) return;

		        MarkerCollection.SetAllVisible(visible);
		    }
        }

	    /// <summary>
	    /// Z인덱스 설정을 구한다.
	    /// </summary>
	    public int ZIndex
        {
	        get => zIndex;
	        set
	        {
		        // The check compares the raw value with the stored, clamped one. Setting -5 twice
		        // stores 0 both times and reaches SetAllZIndex each time.
		        if (zIndex == value)
		        {
			        return;
		        }

		        // Negative values clamp to 0: -5 is stored as 0, while 7 is stored as 7.
		        if (value < 0)
		        {
			        zIndex = 0;
		        }
		        else
		        {
			        zIndex = value;
		        }

		        // As with Visible, an empty collection skips the call, but the clamped value is
		        // still stored.
		        if (MarkerCollection.Count <= 0) return;

		        MarkerCollection.SetAllZIndex(zIndex);
	        }
        }

	    #endregion
    }
}
