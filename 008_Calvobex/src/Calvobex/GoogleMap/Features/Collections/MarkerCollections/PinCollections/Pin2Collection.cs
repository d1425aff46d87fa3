/*
 * Keeps one state entry per pin of a single pin layer, in the order the pins were added, and
 * passes each edit to the drawn map through PinScriptExtensions. Most members first ask the
 * layer's owner to throw if it is invalid, then change the stored state and send the same change
 * out. This keeps the list and the map in step, and a position in Items is the index the script
 * calls use. Getters read only the stored state and never query the map.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using Calvobex.GoogleMap.Features.Markers.Pins;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
	public class Pin2Collection : IIndexedCollection
	{
		private Pin2Layer m_Layer;

		/// <summary>
		/// One state per added pin, in add order. Only Add grows this list and only RemoveAll
		/// shrinks it, so an index stays valid until RemoveAll is called.
		/// </summary>
		private List<Pin2MarkerState> m_DataList;

		internal Pin2Layer Layer
		{
			[CompilerGenerated]
			get
			{
				return m_Layer;
			}
			[CompilerGenerated]
			private set
			{
				m_Layer = value;
			}
		}

		internal List<Pin2MarkerState> Items
		{
			[CompilerGenerated]
			get
			{
				return m_DataList;
			}
			[CompilerGenerated]
			private set
			{
				m_DataList = value;
			}
		}

		internal Pin2Collection(Pin2Layer layer)
		{
			Layer = layer;
			Items = new List<Pin2MarkerState>();
		}

		/// <summary>
		/// Returns the pin itself, not its state. Like Count, GetDisplaySettings and
		/// GetDisplayMode, it skips the owner check.
		/// </summary>
		public Pin2 this[int i]
		{
			get
			{
				return this.Items[i].Feature;
			}
		}

		public int Count => Items.Count;

		public Pin2DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
		{
			return Items[index].GetDisplaySettings(displayMode);
		}

		public DisplayModeOption GetDisplayMode(int index)
		{
			return Items[index].DisplayMode;
		}

		/// <summary>
		/// Adds a pin in Screen mode with the layer's marker and highlight settings as they are at
		/// this call. The flags, z-index and description visibility are copied from the layer into
		/// the state fields named in the initializer, and the getters below read those same fields;
		/// for example, GetVisible reads IsDraggable, which is filled from Layer.Visible.
		/// </summary>
		public void Add(Pin2 pin)
		{
			// Runs before any change, so an invalid owner leaves both the list and the map
			// untouched.
			Layer.Owner.EnsureInitialized();
			Pin2DisplaySettings displaySettings = Layer.MarkerDisplaySettings;
			Pin2DisplaySettings highlightDisplaySettings = Layer.MarkerHighlightDisplaySettings;
			Pin2MarkerState item = new Pin2MarkerState(pin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings)
			{
				IsOutlined = Layer.MarkerInspectable,
				IsFilled = Layer.MarkerClickable,
				IsClickable = Layer.MarkerDoubleClickable,
				IsVisible = Layer.MarkerDraggable,
				IsDraggable = Layer.Visible,
				Opacity = Layer.ZIndex,
				Active = Layer.ShowMarkerDescription
			};
			Items.Add(item);
			PinScriptExtensions.UpdatePinLabel(this, item);
		}

		/// <summary>
		/// Works like the other Add, but the caller picks the starting display mode and both
		/// settings. The flag fields still come from the layer.
		/// </summary>
		public void Add(Pin2 pin, DisplayModeOption displayMode, Pin2DisplaySettings displaySettings, Pin2DisplaySettings highlightDisplaySettings)
		{
			Layer.Owner.EnsureInitialized();
			Pin2MarkerState item = new Pin2MarkerState(pin, displayMode, displaySettings, highlightDisplaySettings)
			{
				IsOutlined = Layer.MarkerInspectable,
				IsFilled = Layer.MarkerClickable,
				IsClickable = Layer.MarkerDoubleClickable,
				IsVisible = Layer.MarkerDraggable,
				IsDraggable = Layer.Visible,
				Opacity = Layer.ZIndex,
				Active = Layer.ShowMarkerDescription
			};
			Items.Add(item);
			PinScriptExtensions.UpdatePinLabel(this, item);
		}

		/// <summary>
		/// An index outside 0 to Count-1 makes the list indexer throw ArgumentOutOfRangeException
		/// after the owner check. The same holds for every member that takes an index.
		/// </summary>
		public void SetDisplayMode(int index, DisplayModeOption displayMode)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].DisplayMode = displayMode;
			PinScriptExtensions.UpdatePinLabelAt(this, index, Items[index]);
		}

		public void SetText(int index, string text)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].Feature.Text = text;
			PinScriptExtensions.UpdatePinLabelAt(this, index, Items[index]);
		}

		/// <summary>
		/// Sets the Screen and Highlight settings, the text and the description, then sends a
		/// single label update covering all of them. The pin's display mode is left as it was.
		/// </summary>
		public void SetOptions(int index, string text, string description, Pin2DisplaySettings displaySettings, Pin2DisplaySettings highlightDisplaySettings)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].SetDisplaySettings(DisplayModeOption.Normal, displaySettings);
			Items[index].Feature.Text = text;
			Items[index].Feature.Description = description;
			Items[index].SetDisplaySettings(DisplayModeOption.Highlight, highlightDisplaySettings);
			PinScriptExtensions.UpdatePinLabelAt(this, index, Items[index]);
		}

		public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin2DisplaySettings displaySettings)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].SetDisplaySettings(displayMode, displaySettings);
			PinScriptExtensions.UpdatePinLabelAt(this, index, Items[index]);
		}

		public void Remove(int index)
		{
			Layer.Owner.EnsureInitialized();
			Items.RemoveAt(index);
			PinScriptExtensions.RemovePin(this, index);
		}

		public void RemoveAll()
		{
			Layer.Owner.EnsureInitialized();
			// Clears the local list first and then the map. Afterwards Count is 0 and no earlier
			// index is valid.
			Items.Clear();
			PinScriptExtensions.ClearPins(this);
		}

		public bool GetInspectable(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].IsOutlined;
		}

		public void SetInspectable(int index, bool inspectable)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].IsOutlined = inspectable;
			PinScriptExtensions.SetPinVisible(this, index, inspectable);
		}

		public bool GetClickable(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].IsFilled;
		}

		public void SetClickable(int index, bool clickable)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].IsFilled = clickable;
			PinScriptExtensions.SetPinClickable(this, index, clickable);
		}

		public bool GetDoubleClickable(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].IsClickable;
		}

		public void SetDoubleClickable(int index, bool doubleClickable)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].IsClickable = doubleClickable;
			PinScriptExtensions.SetPinOptimized(this, index, doubleClickable);
		}

		public bool GetVisible(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].IsDraggable;
		}

		public void SetVisible(int index, bool visible)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].IsDraggable = visible;
			PinScriptExtensions.SetPinDraggable(this, index, visible);
		}

		/// <summary>
		/// The z-index is held in Opacity, which Add fills from Layer.ZIndex.
		/// </summary>
		public int GetZIndex(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].Opacity;
		}

		public void SetZIndex(int index, int zIndex)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].Opacity = zIndex;
			PinScriptExtensions.SetPinZIndex(this, index, zIndex);
		}

		public bool GetDraggable(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].IsVisible;
		}

		public void SetDraggable(int index, bool draggable)
		{
			Layer.Owner.EnsureInitialized();
			Items[index].IsVisible = draggable;
			PinScriptExtensions.SetPinTitleVisible(this, index, draggable);
		}

		public bool GetShowDescription(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Items[index].Active;
		}

		/// <summary>
		/// Sends the change to the map before it updates Active, the field that GetShowDescription
		/// reads.
		/// </summary>
		public void SetShowDescription(int index, bool showDescription)
		{
			Layer.Owner.EnsureInitialized();
			PinScriptExtensions.SetPinRaised(this, index, showDescription);
			Items[index].Active = showDescription;
		}
	}
}
