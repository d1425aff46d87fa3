/*
 * Holds the dot-shaped markers of one layer as a list of DotPinDisplaySet entries. Each entry
 * pairs a DotPin with its normal and highlight settings, its display mode and its per-marker
 * switches. Add builds a new entry from the layer's current marker defaults and hands it to
 * DotPinExtensions before storing it. Every setter first runs the host's ValidateObject, then
 * updates the entry, then passes the new value to a DotPinExtensions call with the same index, so
 * the list and the layer stay in step. Index order is insertion order, and no entry is ever
 * removed here.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
	public class DotPinCollection : IIndexedCollection
	{
		#region Properties

		internal DotPinLayer Layer
		{
			get;
			private set;
		}

		/// <summary>
		/// Position in this list is the index that every getter and setter takes; an index outside
		/// 0..Count-1 throws from List indexing.
		/// </summary>
		internal List<DotPinDisplaySet> Entries
		{
			get;
			private set;
		}

		public DotPin this[int index]
		{
			get
			{
				return this.Entries[index].DotPinFeature;
			}
		}

		public int Count
		{
			get
			{
				return this.Entries.Count;
			}
		}

		#endregion Properties

		#region Constructors

		internal DotPinCollection(DotPinLayer dotPinLayer)
		{
			this.Layer = dotPinLayer;
			this.Entries = new List<DotPinDisplaySet>();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Reads only the stored entry and skips ValidateObject, as GetDisplayMode also does.
		/// </summary>
		public DotPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
		{
			return this.Entries[index].GetModeSettings(displayMode);
		}

		public DisplayModeOption GetDisplayMode(int index)
		{
			return this.Entries[index].DisplayMode;
		}

		public void Add(DotPin dotPin)
		{
			this.Layer.Host.EnsureInitialized();
			DotPinDisplaySettings displaySettings = this.Layer.MarkerDisplaySettings;
			DotPinDisplaySettings highlightDisplaySettings = this.Layer.MarkerHighlightDisplaySettings;
			// The entry starts in DisplayModeOption.Normal. Each layer default lands in a field
			// whose name differs from it: inspectable in IsOutlined, clickable in IsFilled,
			// double-clickable in IsClickable, draggable in IsVisible, the layer's Visible in
			// IsDraggable, ZIndex in Opacity and ShowMarkerDescription in Active. The getters and
			// setters below use the same pairing.
			DotPinDisplaySet item = new DotPinDisplaySet(dotPin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings)
			{
				IsOutlined = this.Layer.MarkerInspectable,
				IsFilled = this.Layer.MarkerClickable,
				IsClickable = this.Layer.MarkerDoubleClickable,
				IsVisible = this.Layer.MarkerDraggable,
				IsDraggable = this.Layer.Visible,
				Opacity = this.Layer.ZIndex,
				Active = this.Layer.ShowMarkerDescription
			};
			// Initialization runs before the append, so the entry is not yet in Entries; its index
			// will equal the old Count.
			DotPinExtensions.InitializeDotPin(this, item);
			this.Entries.Add(item);
		}

		public void SetDisplaySettings(int index, DisplayModeOption displayMode, DotPinDisplaySettings displaySettings)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].SetModeSettings(displayMode, displaySettings);
			DotPinExtensions.ApplyDotPinStyle(this, index, this.Entries[index]);
		}

		public void SetDisplayMode(int index, DisplayModeOption displayMode)
		{
			this.Layer.Host.EnsureInitialized();
			// The mode is stored before ApplyDotPinStyle so that the style call receives the entry
			// with its new mode.
			this.Entries[index].DisplayMode = displayMode;
			DotPinExtensions.ApplyDotPinStyle(this, index, this.Entries[index]);
		}

		public bool GetInspectable(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].IsOutlined;
		}

		public void SetInspectable(int index, bool inspectable)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].IsOutlined = inspectable;
			DotPinExtensions.SetDotPinVisibility(this, index, inspectable);
		}

		public bool GetClickable(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].IsFilled;
		}

		public void SetClickable(int index, bool clickable)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].IsFilled = clickable;
			DotPinExtensions.SetDotPinEnabled(this, index, clickable);
		}

		public bool GetDoubleClickable(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].IsClickable;
		}

		public void SetDoubleClickable(int index, bool doubleClickable)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].IsClickable = doubleClickable;
			DotPinExtensions.SetDotPinFlag(this, index, doubleClickable);
		}

		public bool GetVisible(int index)
		{
			this.Layer.Host.EnsureInitialized();
			// Visibility is read from IsDraggable, the field that Add fills from the layer's
			// Visible.
			return this.Entries[index].IsDraggable;
		}

		public void SetVisible(int index, bool visible)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].IsDraggable = visible;
			DotPinExtensions.SetDotPinState(this, index, visible);
		}

		public int GetZIndex(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].Opacity;
		}

		public void SetZIndex(int index, int zIndex)
		{
			this.Layer.Host.EnsureInitialized();
			// Any int is accepted, kept in Opacity and passed on unchanged.
			this.Entries[index].Opacity = zIndex;
			DotPinExtensions.SetDotPinValue(this, index, zIndex);
		}

		public bool GetDraggable(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].IsVisible;
		}

		public void SetDraggable(int index, bool draggable)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].IsVisible = draggable;
			DotPinExtensions.SetDotPinSelected(this, index, draggable);
		}

		public bool GetShowDescription(int index)
		{
			this.Layer.Host.EnsureInitialized();
			return this.Entries[index].Active;
		}

		public void SetShowDescription(int index, bool showDescription)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].Active = showDescription;
			// The description switch is kept in Active and forwarded through SetDotPinHighlighted.
			DotPinExtensions.SetDotPinHighlighted(this, index, showDescription);
		}

		public void SetLocation(int index, double lat, double lng)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries[index].DotPinFeature.Lat = lat;
			this.Entries[index].DotPinFeature.Lng = lng;
			DotPinExtensions.SetDotPinCoordinates(this, index, lat, lng);
		}

		public void Remove(int index)
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries.RemoveAt(index);
			DotPinExtensions.SetDotPinIndex(this, index);
		}

		public void RemoveAll()
		{
			this.Layer.Host.EnsureInitialized();
			this.Entries.Clear();
			DotPinExtensions.RefreshDotPin(this);
		}

		#endregion Methods
	}
}
