/*
 * Holds the state of one map layer of text pins that are grouped into clusters. The state covers
 * the cluster styles for each size, the shared pin styles, and a set of on/off interaction flags.
 * Each setter compares the new value with the stored one and returns early when nothing changes.
 * Otherwise it stores the value and pushes it to every item in MarkerCollection or
 * ClusterCollection by index. Cluster colours change only through SetClusterColor and
 * SetClusterHighlightColor, which rewrite the style for one size and re-apply it to clusters of
 * that size in the matching display mode.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
	public sealed class ClusterableTextPinLayer : IFeatureLayer
	{
		/// <summary>
		/// The BridgeBase passed to the constructor as layerCollection; it is set once and never
		/// replaced here.
		/// </summary>
		internal BridgeBase Host { get; private set; }
		public EFeatureLayerType FeatureLayerType { get; private set; }
		public string Id { get; private set; }
		public string DisplayName { get; set; }

		/// <summary>
		/// One entry per EClusterSize value, indexed by that value cast to int; gives the fill for
		/// clusters shown in normal mode.
		/// </summary>
		internal ClusterDisplaySettings[] ClusterStyles { get; private set; }
		/// <summary>
		/// Same indexing as ClusterStyles, used for clusters shown in highlight mode.
		/// </summary>
		internal ClusterDisplaySettings[] ClusterHighlightStyles { get; private set; }

		/// <summary>
		/// Readonly, so this object keeps its identity for the layer's lifetime; the setter takes
		/// new values through CopyFrom instead of replacing it.
		/// </summary>
		private readonly TextPinDisplaySettings markerDisplaySettings;
		public TextPinDisplaySettings MarkerDisplaySettings
		{
			get { return markerDisplaySettings; }
			set
			{
				// A null assignment is ignored and leaves the settings and every pin unchanged;
				// otherwise each pin gets these settings for its normal mode.
				if(value == null) return;
				markerDisplaySettings.CopyFrom(value);
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, markerDisplaySettings);
			}
		}

		private readonly TextPinDisplaySettings markerHighlightDisplaySettings;
		public TextPinDisplaySettings MarkerHighlightDisplaySettings
		{
			get { return markerHighlightDisplaySettings; }
			set
			{
				// Same rule as MarkerDisplaySettings, applied to each pin's highlight mode.
				if(value == null) return;
				markerHighlightDisplaySettings.CopyFrom(value);
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, markerHighlightDisplaySettings);
			}
		}

		public ClusterableTextPinCollection MarkerCollection { get; private set; }
		public ClusterableTextPinClusterCollection ClusterCollection { get; private set; }

		/// <summary>
		/// Caller-supplied object taken from the constructor's tag argument; nothing here reads it.
		/// </summary>
		public object Tag { get; set; }

		internal ClusterableTextPinLayer(BridgeBase layerCollection, string id, object tag = null)
		{
			Host = layerCollection;
			FeatureLayerType = EFeatureLayerType.ClusterableTextPin;
			Id = id;
			DisplayName = id;
			// The arrays are sized by the number of enum values and indexed by each value cast to
			// int, so EClusterSize must run contiguously from 0; a gap or a larger value would
			// throw IndexOutOfRangeException.
			var clusterSizes = Enum.GetValues(typeof(EClusterSize));
			ClusterStyles = new ClusterDisplaySettings[clusterSizes.Length];
			ClusterHighlightStyles = new ClusterDisplaySettings[clusterSizes.Length];
			foreach(EClusterSize clusterSize in clusterSizes)
			{
				ClusterStyles[((int)clusterSize)] = new ClusterDisplaySettings
				{
					ClusterSize = clusterSize,
					FillColor = ClusterSizeTable.GetColor(clusterSize)
				};
				// Every highlight style starts with the same ClusterSizeTable.DefaultColor, while
				// each normal style gets its own colour for its size.
				ClusterHighlightStyles[(int)clusterSize] = new ClusterDisplaySettings
				{
					ClusterSize = clusterSize,
					FillColor = ClusterSizeTable.DefaultColor
				};
			}
			// Backing fields are set directly rather than through the properties, because the
			// setters dereference MarkerCollection and ClusterCollection, which are only created
			// further down.
			clusterClickable = true;
			clusterInspectable = true;
			showMarkerDescription = true;
			markerInspectable = true;
			markerClickable = true;
			markerDoubleClickable = true;
			markerDraggable = false;
			visible = true;
			zIndex = 0;
			markerDisplaySettings = new TextPinDisplaySettings();
			// Only the highlight fill differs from a default TextPinDisplaySettings.
			markerHighlightDisplaySettings = new TextPinDisplaySettings
			{
				FillColor = Color.LightBlue
			};
			// Both collections are given this layer and are created after every setting is in
			// place.
			MarkerCollection = new ClusterableTextPinCollection(this);
			ClusterCollection = new ClusterableTextPinClusterCollection(this);

			Tag = tag;
		}

		#region Display Settings
		/// <summary>
		/// Example: a cluster of this size at index 3 in Normal mode is re-applied, but one at
		/// index 5 in Highlight mode is skipped and keeps its highlight fill. Passing the colour
		/// already stored returns before any cluster is touched.
		/// </summary>
		public void SetClusterColor(EClusterSize size, Color color)
		{
			if(ClusterStyles[(int)size].FillColor.Equals(color)) return;

			ClusterStyles[(int)size].FillColor = color;
			for(int i = 0; i < ClusterCollection.Count; i++)
			{
				// Only clusters whose current size equals the changed size are re-applied.
				if(ClusterCollectionExtensions.ReadClusterSize(ClusterCollection, i) != size) continue;
				var displayMode = ClusterCollection.GetDisplayMode(i);
				if(displayMode == DisplayModeOption.Highlight) continue;

				ClusterCollection.ApplyDisplayMode(i, displayMode, size);
			}
		}

		/// <summary>
		/// Mirror of SetClusterColor: it updates the highlight entry and re-applies only clusters
		/// of this size that are currently highlighted.
		/// </summary>
		public void SetClusterHighlightColor(EClusterSize size, Color color)
		{
			if(ClusterHighlightStyles[(int)size].FillColor.Equals(color)) return;

			ClusterHighlightStyles[(int)size].FillColor = color;
			for(int i = 0; i < ClusterCollection.Count; i++)
			{
				if(ClusterCollectionExtensions.ReadClusterSize(ClusterCollection, i) != size) continue;
				var displayMode = ClusterCollection.GetDisplayMode(i);
				if(displayMode != DisplayModeOption.Highlight) continue;

				ClusterCollection.ApplyDisplayMode(i, displayMode, size);
			}
		}
		#endregion

		#region Event Settings
		private bool clusterClickable;
		public bool ClusterClickable
		{
			get { return clusterClickable; }
			set
			{
				if(clusterClickable == value) return;
				clusterClickable = value;
				ClusterCollection.SetVisible(value);
			}
		}
		private bool clusterInspectable;
		public bool ClusterInspectable
		{
			get { return clusterInspectable; }
			set
			{
				if(clusterInspectable == value) return;
				clusterInspectable = value;
				ClusterCollection.SetLabelsVisible(value);
			}
		}

		/// <summary>
		/// Each marker flag below follows one pattern: skip when unchanged, store the flag, then
		/// push it to every pin by index. With no pins, only the stored flag changes.
		/// </summary>
		private bool showMarkerDescription;
		public bool ShowMarkerDescription
		{
			get { return showMarkerDescription; }
			set
			{
				if(showMarkerDescription == value) return;
				this.showMarkerDescription = value;
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetShowDescription(i, value);
			}
		}
		private bool markerInspectable;
		public bool MarkerInspectable
		{
			get { return markerInspectable; }
			set
			{
				if(markerInspectable == value) return;
				this.markerInspectable = value;
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetInspectable(i, value);
			}
		}
		private bool markerClickable;
		public bool MarkerClickable
		{
			get { return markerClickable; }
			set
			{
				if(markerClickable == value) return;
				this.markerClickable = value;
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetClickable(i, value);
			}
		}
		private bool markerDoubleClickable;
		public bool MarkerDoubleClickable
		{
			get { return markerDoubleClickable; }
			set
			{
				if(markerDoubleClickable == value) return;
				this.markerDoubleClickable = value;
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDoubleClickable(i, value);
			}
		}
		private bool markerDraggable;
		public bool MarkerDraggable
		{
			get { return markerDraggable; }
			set
			{
				if(markerDraggable == value) return;
				this.markerDraggable = value;
				for(int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDraggable(i, value);
			}
		}
		#endregion

		#region Z-Index & Visible
		private bool visible;
		public bool Visible
		{
			get { return visible; }
			set
			{
				if(visible == value) return;
				this.visible = value;
				// The Count check skips SetAllVisible on an empty layer, but the stored flag still
				// changes.
				if(MarkerCollection.Count > 0) MarkerCollection.SetAllVisible(value);
			}
		}

		private int zIndex;
		public int ZIndex
		{
			get { return zIndex; }
			set
			{
				if(zIndex == value) return;
				int minZIndex = value;
				if(minZIndex >= 0) zIndex = value; // Set ZIndex
				else zIndex = 0;

				if(MarkerCollection.Count > 0) MarkerCollection.SetAllZIndex(zIndex);
			}
		}
		#endregion
	}
}
