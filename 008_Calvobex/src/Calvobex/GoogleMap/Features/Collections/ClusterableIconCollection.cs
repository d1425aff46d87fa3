/*
 * Holds one display-state entry per icon of a clusterable icon layer, in insertion order, so an
 * icon's list index identifies it in every getter and setter. Add copies the layer's current
 * defaults into a new entry, passes it to ClusterableIconCollectionExtensions for styling, then
 * appends it. Setters update the stored entry first and then push the change through the same
 * extensions class using the same index. Every mutating call, and every flag read, first calls
 * Layer.Owner.EnsureInitialized. Entries and the rendered icons stay matched only by position, so
 * a removal has to happen in both.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections
{
    public class ClusterableIconCollection : IIndexedCollection
    {
        #region IconCollection Private Properties

        /// <summary>
        /// Supplies the default settings and flags for new icons, and the owner that must be
        /// initialized before any change.
        /// </summary>
        internal ClusterableIconLayer Layer { get; private set; }
        /// <summary>
        /// Parallel to the rendered icons, so entry i here and icon i on the map are the same icon.
        /// </summary>
        internal List<IconDisplayState> Entries { get; private set; }

        #endregion

        #region IconCollection Public Constructors

        internal ClusterableIconCollection(ClusterableIconLayer clusterableIconLayer)
        {
            Layer = clusterableIconLayer;
            Entries = new List<IconDisplayState>();
        }

        #endregion

        #region IconCollection Public Properties

        /// <summary>
        /// Returns only the icon, not its display state. An out-of-range index throws from List.
        /// </summary>
        public Icon this[int i]
        {
            get { return Entries[i].Icon; }
        }

        public int Count
        {
            get { return Entries.Count; }
        }

        #endregion

        #region IconCollection Public Methods

        /// <summary>
        /// Reads the stored settings for the given mode without calling EnsureInitialized.
        /// </summary>
        public IconDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Entries[index].GetSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        public void Add(Icon icon)
        {
            Layer.Owner.EnsureInitialized();
            IconDisplaySettings iconDisplaySettings = Layer.IconDisplaySettings;
            IconDisplaySettings iconHighlightDisplaySettings = Layer.IconHighlightDisplaySettings;
            // The layer flags go into differently named fields. Inspectable is kept in IsOutlined,
            // clickable in IsFilled, double-clickable in IsClickable, draggable in IsVisible,
            // visible in IsDraggable, z-index in Opacity and show-description in Active. The
            // getters below read each value back through the same pairing.
            IconDisplayState iconFeature = new IconDisplayState(icon, DisplayModeOption.Normal, iconDisplaySettings, iconHighlightDisplaySettings)
            {
                IsOutlined = Layer.IconInspectable,
                IsFilled = Layer.IconClickable,
                IsClickable = Layer.IconDoubleClickable,
                IsVisible = Layer.IconDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowIconDescription
            };
            // The entry is styled before it is appended, so Count still leaves out the new icon
            // during this call. With 3 icons, for example, the new one is styled while Count is 3
            // and then ends up at index 3.
            ClusterableIconCollectionExtensions.ApplyClusterIconStyle(this, iconFeature);
            Entries.Add(iconFeature);
        }

        /// <summary>
        /// Works like the other Add, except that the caller sets the mode and both settings instead
        /// of the layer defaults. The interaction flags still come from the layer.
        /// </summary>
        public void Add(Icon icon,  DisplayModeOption displayMode, IconDisplaySettings displaySettings, IconDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();
            IconDisplayState iconFeature = new IconDisplayState(icon, displayMode, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = Layer.IconInspectable,
                IsFilled = Layer.IconClickable,
                IsClickable = Layer.IconDoubleClickable,
                IsVisible = Layer.IconDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowIconDescription
            };
            ClusterableIconCollectionExtensions.ApplyClusterIconStyle(this, iconFeature);
            Entries.Add(iconFeature);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, IconDisplaySettings displaySettings)
        {
            Layer.Owner.EnsureInitialized();
            // The settings are stored before the restyle so that ApplyIconStyleAt reads the new
            // values.
            Entries[index].SetSettings(displayMode, displaySettings);
            ClusterableIconCollectionExtensions.ApplyIconStyleAt(this, index, Entries[index]);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].DisplayMode = displayMode;
            ClusterableIconCollectionExtensions.ApplyIconStyleAt(this, index, Entries[index]);
        }

        public void SetText(int index, string text)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].Icon.Text = text;
            ClusterableIconCollectionExtensions.ApplyIconStyleAt(this, index, Entries[index]);
        }

        public void SetOptions(int index, string text, string description, IconDisplaySettings displaySettings, IconDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].Icon.Text = text;
            Entries[index].Icon.Description = description;
            // Normal and Highlight settings are both replaced, and a single restyle afterwards
            // covers the text, description and both settings.
            Entries[index].SetSettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].SetSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            ClusterableIconCollectionExtensions.ApplyIconStyleAt(this, index, Entries[index]);
        }

        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Owner.EnsureInitialized();
            // The stored coordinates are updated so that later reads of the Icon match. Only the
            // position is pushed, with no restyle.
            Entries[index].Icon.Lat = lat;
            Entries[index].Icon.Lng = lng;
            ClusterableIconCollectionExtensions.SetIconPosition(this, index, lat, lng);
        }

        public void RemoveAll()
        {
            Layer.Owner.EnsureInitialized();
            ClusterableIconCollectionExtensions.ClearIcons(this);
            Entries.Clear();
        }

        public void Remove(int index)
        {
            Layer.Owner.EnsureInitialized();
            // The map icon is removed before the entry, while the index still points to the same
            // icon in both. After RemoveAt the later icons shift down, so removing index 1 of 4
            // turns old index 3 into 2.
            ClusterableIconCollectionExtensions.RemoveIconAtIndex(this, index);
            Entries.RemoveAt(index);
        }

        public bool GetInspectable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsOutlined = inspectable;
            ClusterableIconCollectionExtensions.SetIconFlag(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            ClusterableIconCollectionExtensions.SetIconToggle(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsClickable = doubleClickable;
            ClusterableIconCollectionExtensions.SetIconState(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsDraggable;
        }

        /// <summary>
        /// Sets visibility for the whole layer. Every entry gets the same value, followed by one
        /// visibility call for the collection rather than one per index.
        /// </summary>
        internal void SetVisible(bool visible)
        {
            Layer.Owner.EnsureInitialized();
            foreach (IconDisplayState feature in Entries)
            {
                feature.IsDraggable = visible;
            }
            ClusterableIconCollectionExtensions.SetIconVisibility(this, visible);
        }

        public int GetZIndex(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].Opacity;
        }

        /// <summary>
        /// Writes the layer-wide value into every entry's Opacity field, which GetZIndex reads
        /// back.
        /// </summary>
        internal void SetZIndex(int zIndex)
        {
            Layer.Owner.EnsureInitialized();
            foreach (IconDisplayState feature in Entries)
            {
                feature.Opacity = zIndex;
            }
            ClusterableIconCollectionExtensions.RemoveIconAt(this, zIndex);
        }

        public bool GetDraggable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Owner.EnsureInitialized();
            // Per-icon flag, stored in IsVisible and read back by GetDraggable.
            Entries[index].IsVisible = draggable;
            ClusterableIconCollectionExtensions.SetIconEditable(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Owner.EnsureInitialized();
            // Stored in Active, which GetShowDescription reads back.
            Entries[index].Active = showDescription;
            ClusterableIconCollectionExtensions.SetIconDraggable(this, index, showDescription);
        }

        #endregion
    }
}
