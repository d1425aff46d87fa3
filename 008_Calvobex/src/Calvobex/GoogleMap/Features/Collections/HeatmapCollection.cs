/*
 * Keeps one display-state entry per heatmap on a single layer, pairing each heatmap with its
 * default display mode and its normal and highlight settings. Positions in that list are the
 * zero-based indexes that every public member takes. Most changing calls first ask the layer's
 * owner to confirm the map is initialized, then change the entry, then pass the collection and
 * index to HeatmapCollectionExtensions to apply the change. Adding, setting data, removing and
 * clearing are handed to those extension helpers in full, while settings and the visibility flag
 * are stored here first.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.GeoData;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections
{
	/// <summary>
	/// Represents a list of heatmaps in a <see cref="HeatmapLayer"/> object.
	/// </summary>
	/// <remarks>Cannot be inherited.</remarks>
	public sealed class HeatmapCollection : IIndexedCollection
	{
		#region private members

		/// <summary>
		/// The layer set at construction, whose Owner runs the initialization check before adds,
		/// updates, reads of visibility and visibility changes.
		/// </summary>
		private HeatmapLayer heatmapLayer;
		/// <summary>
		/// Holds entries in the order they were added, so an entry's position here is the index
		/// callers use for that heatmap.
		/// </summary>
		private List<HeatmapDisplayState> heatmapItemList;

		internal HeatmapLayer Layer
		{
			get { return heatmapLayer; }
			private set { heatmapLayer = value; }
		}

		internal List<HeatmapDisplayState> Entries
		{
			get { return heatmapItemList; }
			private set { heatmapItemList = value; }
		}

		#endregion private members

		#region constructor

		/// <summary>
		/// Only code in the same assembly can create a collection, and each one starts empty, so
		/// Count is 0 until Add runs.
		/// </summary>
		internal HeatmapCollection(HeatmapLayer layer)
		{
			Layer = layer;
			Entries = new List<HeatmapDisplayState>();
		}

		#endregion constructor

		#region public properties

		/// <summary>
		/// Returns the <see cref="Heatmap"/> object at the given zero-based index.
		/// </summary>
		/// <param name="index">The specified zero-based index.</param>
		/// <returns>The <see cref="Heatmap"/> object at the given zero-based index.</returns>
		public Heatmap this[int index]
		{
			// Uses the List indexer, so an index below 0 or at or above Count throws
			// ArgumentOutOfRangeException; with Count 2, index 2 throws.
			get { return Entries[index].Heatmap; }
		}

		/// <summary>
		/// Returns the number of elements contained in the <see cref="HeatmapCollection"/> object.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="HeatmapCollection"/> object.</returns>
		public int Count
		{
			get { return Entries.Count; }
		}

		#endregion public properties

		#region public methods

		/// <summary>
		/// Retrieves a <see cref="HeatmapDisplaySettings"/> object containing the cached display settings at the current <see cref="DataLayer.ZoomLevel"/>.
		/// </summary>
		/// <param name="index">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <param name="displayMode">The <see cref="DisplayModeOption"/> value which corresponds to the requested cached display settings.</param>
		/// <returns>The <see cref="HeatmapDisplaySettings"/> object containing the cached display settings.</returns>
		public HeatmapDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
		{
			// The entry's GetSettings chooses between its stored settings based on displayMode, so
			// the two modes can return different objects for the same heatmap.
			return Entries[index].GetSettings(displayMode);
		}

		/// <summary>
		/// Retrieves the default <see cref="DisplayModeOption"/> value for the <see cref="Heatmap"/> object at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <returns><see cref="DisplayModeOption"/> value.</returns>
		public DisplayModeOption GetDisplayMode(int index)
		{
			return Entries[index].DisplayMode;
		}

		/// <summary>
		/// Adds a <see cref="Heatmap"/> object to the <see cref="HeatmapCollection"/> collection.
		/// </summary>
		/// <param name="heatmap">The <see cref="Heatmap"/> object to add.</param>
		/// <param name="displayMode">The default <see cref="DisplayModeOption"/> object for setting the display settings.</param>
		/// <param name="displaySettings">The <see cref="HeatmapDisplaySettings"/> object associated with the heatmap.</param>
		/// <param name="highlightDisplaySettings">The <see cref="HeatmapDisplaySettings"/> object which describes the display properties for the highlight heatmap.</param>
		public void Add(
			Heatmap heatmap,
			DisplayModeOption displayMode,
			HeatmapDisplaySettings displaySettings,
			HeatmapDisplaySettings highlightDisplaySettings)
		{
			// The entry is declared here but built only after the initialization check passes, so
			// a failed check creates nothing and adds nothing.
			HeatmapDisplayState item;

			//check to confirm DataLayer is initialized
			Layer.Owner.EnsureInitialized();
			// Bundles the heatmap with its default mode and both settings objects, so later calls
			// can look them up by index.
			item = new HeatmapDisplayState(
				heatmap,
				displayMode,
				displaySettings,
				highlightDisplaySettings);
			// The entry is handed to the extension helper along with the whole collection, rather
			// than being appended to Entries in this method.
			HeatmapCollectionExtensions.AddHeatmap(this, item);
		}

		/// <summary>
		/// Updates the display settings for the specified <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> collection.
		/// </summary>
		/// <param name="heatmapIndex">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <param name="displayMode">The <see cref="DisplayModeOption"/> value which corresponds to the display settings.</param>
		/// <param name="displaySettings">The <see cref="HeatmapDisplaySettings"/> object associated with the heatmap.</param>
		public void SetDisplaySettings(
			int heatmapIndex,
			DisplayModeOption displayMode,
			HeatmapDisplaySettings displaySettings)
		{
			//check to confirm DataLayer is initialized
			Layer.Owner.EnsureInitialized();
			// The new settings are stored before UpdateHeatmap runs, so the update sees them; with
			// the two steps swapped, the old settings would be applied.
			Entries[heatmapIndex].SetSettings(displayMode, displaySettings);
			HeatmapCollectionExtensions.UpdateHeatmap(this, heatmapIndex);
		}

		/// <summary>
		/// Updates the set of weighted latitude and longitude coordinates for the specified <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.
		/// </summary>
		/// <param name="heatmapIndex">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <param name="weightedLatLngs">The <see cref="WeightedLatLng"/> collection to set.</param>
		public void SetData(
			int heatmapIndex,
			List<WeightedLatLng> weightedLatLngs)
		{
			//check to confirm DataLayer is initialized
			Layer.Owner.EnsureInitialized();
			// The entry itself is left as it is here; the index and coordinate list go straight to
			// the extension helper.
			HeatmapCollectionExtensions.SetHeatmapData(this, heatmapIndex, weightedLatLngs);
		}

		/// <summary>
		/// Removes the <see cref="Heatmap"/> object from a <see cref="HeatmapCollection"/>.
		/// </summary>
		/// <param name="heatmapIndex">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		public void Remove(int heatmapIndex)
		{
			// No initialization check runs here, unlike Add; the index is passed unchanged to the
			// helper.
			HeatmapCollectionExtensions.RemoveHeatmapAt(this, heatmapIndex);
		}

		/// <summary>
		/// Removes all <see cref="Heatmap"/> objects from a <see cref="HeatmapCollection"/> object.
		/// </summary>
		public void RemoveAll()
		{
			// As with Remove, clearing starts without the initialization check and leaves the
			// whole job to the helper.
			HeatmapCollectionExtensions.ClearHeatmaps(this);
		}

		/// <summary>
		/// Returns a value indicating whether data collected into the <see cref="Heatmap"/> object at the specified index is visible.
		/// </summary>
		/// <param name="index">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <returns>True if the heatmap is visible.</returns>
		public bool GetVisible(int index)
		{
			Layer.Owner.EnsureInitialized();
			return Entries[index].IsDraggable;
		}

		/// <summary>
		/// Controls if the data collected into the <see cref="Heatmap"/> object at the specified index should be made visible.
		/// </summary>
		/// <param name="heatmapIndex">The zero-based index of the <see cref="Heatmap"/> object in the <see cref="HeatmapCollection"/> object.</param>
		/// <param name="visible">True if the heatmap is visible.</param>
		public void SetVisible(
			int heatmapIndex,
			bool visible)
		{
			Layer.Owner.EnsureInitialized();
			Entries[heatmapIndex].IsDraggable = visible;
			// The value sent through SetHeatmapFlag is the same one just stored in the entry, so
			// the stored state and the flag sent match.
			HeatmapCollectionExtensions.SetHeatmapFlag(this, heatmapIndex, visible);
		}

		#endregion public methods
	}
}
