/*
 * Wraps one inventory item as a map feature, adding selection, filtering, label, legend colour, a
 * group-area text and the work tags attached to it.
 */
using System.Collections.Generic;
using System.Windows.Interop;
using Mapsui.Geometries;
using Mapsui.Providers;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model.Dto.TableView;

namespace iSiMAN5.App.Controls.Map.Features
{
    internal class TreeFeature : Feature
    {
        public TreeFeature(InventoryItemTableDto inventoryItem)
        {
            InventoryItem = inventoryItem;
        }

        public bool IsSelected { get; set; }

        public bool IsConifer { get; set; }

        public bool IsFiltered { get; set; }

        /// <summary>
        /// Returns null when no inventory item is attached.
        /// </summary>
        public decimal? CrownDiam => InventoryItem?.CrownDiam;

        public InventoryItemTableDto InventoryItem { get; private set; }

        public string Label { get; set; }

        public System.Windows.Media.Color? LegendColor { get; set; }

        /// <summary>
        /// An item counts as a single tree only when its own flag agrees with a point geometry;
        /// IsGroup likewise requires a polygon.
        /// </summary>
        public bool IsSingle => InventoryItem.IsSingle && Geometry is Point;

        public bool IsGroup => InventoryItem.IsGroup && Geometry is Polygon;

        public string GroupArea { get; set; }

        public List<TagFeature> Tags { get; set; }
    }
}
