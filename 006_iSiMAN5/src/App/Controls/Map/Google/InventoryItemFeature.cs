/*
 * Wraps one inventory item's map marker or polygon and records a pending new position without
 * changing the originals. Groups are placed by a polygon and other items by a pin, and SetLocation
 * and SetPath each accept only the matching kind. Move offsets the pending position, or else a
 * copy of the pin or the polygon's first path, and stores the result as the new position.
 */
using System.Linq;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Markers;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.GeoData;
using iSiMAN5.App.Model.Dto.TableView;
using Mapsui.Geometries;
using Polygon = Calvobex.GoogleMap.Features.Polygon;

namespace iSiMAN5.App.Controls.Map.Google
{
    internal class InventoryItemFeature
    {
        public InventoryItemFeature(InventoryItemTableDto inventoryItem, string label, Pin2 pin, Polygon polygon)
        {
            InventoryItem = inventoryItem;
            Label = label;
            Pin = pin;
            Polygon = polygon;
        }

        public Pin2 Pin { get; private set; }
        public Polygon Polygon { get; }
        public string Label { get; }
        public LatLng NewLocation { get; private set; }
        public Path NewPath { get; private set; }
        public bool IsGroup { get { return InventoryItem.IsGroup; } }

        public bool HasLocation
        {
            // Parsed as (IsGroup && Polygon != null) || Pin != null, so any item with a pin counts
            // as located, group or not.
            get => IsGroup && Polygon != null ||
                   Pin != null;
        }

        public bool HasNewLocation
        {
            // Parsed the same way: a pending path counts only for groups, while a pending location
            // counts for any item.
            get => IsGroup && NewPath != null ||
                   NewLocation != null;
        }

        public InventoryItemTableDto InventoryItem { get; }

        public int? PinIndex { get; set; }

        public int? PolygonIndex { get; set; }

        public BoundingBox GetBoundingBox()
        {
            if (HasLocation)
            {
                if (IsGroup)
                {
                    var paths = Polygon?.GetPaths();
                    // A group uses the box around its first path's points and falls back to its
                    // pin's point when the polygon has no paths.
                    if (paths != null && paths.Count > 0)
                        return new BoundingBox(paths.First().LatLngs.Select(x => new Mapsui.Geometries.Point(x.Lng, x.Lat)));
                }
                return new BoundingBox(Pin.Lng, Pin.Lat, Pin.Lng, Pin.Lat);
            }

            return null;
        }

        public void SetLocation(LatLng location)
        {
            if (!IsGroup)
            {
                NewLocation = location;
            }
        }

        public void SetPath(Path path)
        {
            if (IsGroup)
            {
                NewPath = path;
            }
        }

        /// <summary>
        /// The vector's X is added to longitude and Y to latitude; repeated moves add up on the
        /// pending position.
        /// </summary>
        public void Move(Mapsui.Geometries.Point vector)
        {
            if (!HasLocation) return;

            if (IsGroup)
            {
                // The polygon's own first path is used only until a pending path exists, and its
                // points are shifted in place.
                var path = Polygon?.GetPaths()?.FirstOrDefault();
                if (HasNewLocation)
                {
                    path = NewPath;
                }

                if (path != null)
                {
                    path.LatLngs.ForEach(x =>
                    {
                        x.Lng += vector.X;
                        x.Lat += vector.Y;
                    });

                    SetPath(path);
                }
            }
            else
            {
                // A new LatLng built from the pin, so the pin keeps its position; e.g. pin Lat 50,
                // Lng 14 moved by X 0.5, Y -0.25 gives Lat 49.75, Lng 14.5.
                var location = new LatLng(Pin.Lat, Pin.Lng);
                if (HasNewLocation)
                {
                    location = NewLocation;
                }

                if (location != null)
                {
                    location.Lng += vector.X;
                    location.Lat += vector.Y;

                    SetLocation(location);
                }
            }
        }
    }
}
