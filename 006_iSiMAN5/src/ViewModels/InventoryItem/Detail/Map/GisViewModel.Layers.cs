/*
 * Builds the map's layer stack and reacts to changes in it. SetMap adds the tool list's layers in
 * reverse, then the fixed overlay layers, and subscribes to each base layer so that toggling it
 * rebuilds the layers and reapplies zoom limits. Viewport moves restart two timers, and tag
 * selection toggles the remove-tag edit mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Enums;
using iSiMAN5.ViewModels.Base;
using Mapsui.Layers;
using Mapsui.Providers;
using NaturalSort.Extension;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal partial class GisViewModel : MapControlBase, IViewAware
    {
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the last three checks form one clause: true when
        /// nothing is selected, when the first item is null, or when exactly one group is selected;
        /// two selected items give false.
        /// </summary>
        private bool IsAddWorkTagButtonEnabled()
        {
            return Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount == 0
                || Parent.Parent.Parent.InventoryItemListControl.FirstSelectedInventoryItem == null
                || Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount == 1
                && Parent.Parent.Parent.InventoryItemListControl.FirstSelectedInventoryItem != null
                && Parent.Parent.Parent.InventoryItemListControl.FirstSelectedInventoryItem.IsGroup;
        }
        
        private async void MapsuiLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is registered with an empty property name, so every change arrives here
            // and only Enabled is acted on.
            if (e.PropertyName == nameof(BaseLayer.Enabled))
            {
                await UpdateLayers();
                // Runs only after the awaited layer update completes.
                SetMapZoomLimits(Map, MapControl);
            }
        }

        private void SelectedTagsChanged()
        {
            var removeWorkTagMode = EditModes?
                .FirstOrDefault(x => x.Mode == MapEditMode.RemoveWorkTag);

            if (removeWorkTagMode != null)
            {
                // UpdateEditMode still runs when this mode is absent.
                removeWorkTagMode.IsEnabled = _selectedTags.Count > 0;
            }

            UpdateEditMode();
        }

        public void GpsMouseRightButtonDown()
        {
            Parent.ToolsOpened = true;

            // Collapses the other sections so that only GPS stays expanded.
            Tools.LayersExpanded = false;
            Tools.GisToolsExpanded = false;
            Tools.DrawExpanded = false;
            Tools.LocationExpanded = false;
            Tools.GpsExpanded = true;
        }

        private void ViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Center" ||
                e.PropertyName == "Resolution")
            {
                // Stop then Start restarts the interval, so the timer fires only after changes
                // pause.
                _viewportChangedTimer.Stop();
                _viewportChangedTimer.Start();

                // While a position is being reverted, position logging is not rescheduled.
                if (!_revertingPosition)
                {
                    _logPositionTimer.Stop();
                    _logPositionTimer.Start();
                }
            }
        }

        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        private static readonly IComparer<IFeature> _featureComparer = new FeatureComparer();

        private static readonly List<string> EXCLUDED_SEARCH_CATEGORIES =
            new List<string> { "amenity", "office" };

        internal async Task SetMap(Mapsui.Map map)
        {
            // Later-added layers draw above earlier ones, so reversing puts the first listed layer
            // on top.
            foreach (var layer in Tools.Layers.Reverse())
            {
                var mapsuiLayer = await layer.GetMapsuiLayer();

                if (mapsuiLayer != null)
                {
                    // Removing before adding keeps a layer from getting the handler twice when
                    // SetMap runs again.
                    PropertyChangedEventManager.RemoveHandler(mapsuiLayer, MapsuiLayerPropertyChanged, string.Empty);
                    PropertyChangedEventManager.AddHandler(mapsuiLayer, MapsuiLayerPropertyChanged, string.Empty);

                    map.Layers.Add(mapsuiLayer);
                }
            }

            map.Layers.Add(_inventoryItemLayer);
            map.Layers.Add(_inventoryItemLabelLayer);
            map.Layers.Add(_drawLayer);
            map.Layers.Add(_gpsLayer);
            map.Layers.Add(_vertexLayer);

            RepositionAttributions(map.Layers);

            // No map control is passed here.
            SetMapZoomLimits(map, null);
        }
    }
}
