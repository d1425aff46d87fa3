/*
 * Backs a file-import dialog for map drawings. The chosen files and the source coordinate system
 * feed CanImport, so both setters raise its change notice. Import reads every path on a background
 * task. Each file goes to the shapefile reader or the GeoJSON reader, and both turn features into
 * DrawFeatures in EPSG 3857. The combined list is returned as the dialog's result data. Path holds
 * one file name, or several joined by newlines. The private _multiplePaths flag, set only by
 * BrowsePath, tells Import whether to split it.
 */
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using iSiMAN5.App.Controls.Map.Geometries;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using NetTopologySuite.IO;
using Point = NetTopologySuite.Geometries.Point;
using LineString = NetTopologySuite.Geometries.LineString;
using Polygon = NetTopologySuite.Geometries.Polygon;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class ImportDrawingViewModel : DialogViewModelBase
    {
        public ImportDrawingViewModel()
        {
            Title = LocalizationHelper.GetLocalized("ImportDrawing");
            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            // FirstOrDefault gives null when KnownCrs has no entry for this code, so CanImport
            // stays false until the user picks a system.
            CoordinateSystem = CoordinateSystems.Where(x => x.EpsgCode == 25832).FirstOrDefault(); // UTM32N
        }
        
        public List<CoordinateSystem> CoordinateSystems
        {
            get => _coordinateSystems;
            set
            {
                if (Equals(CoordinateSystems, value)) return;
                _coordinateSystems = value;
                OnPropertyChanged(nameof(CoordinateSystems));
            }
        }

        public CoordinateSystem CoordinateSystem
        {
            get => _coordinateSystem;
            set
            {
                if (Equals(_coordinateSystem, value)) return;
                _coordinateSystem = value;
                // CanImport is computed, not stored, so each setter it depends on must announce
                // it; without this, bound Import buttons would not refresh.
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                if (string.Equals(_path, value, StringComparison.Ordinal)) return;
                _path = value;
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(Path));
            }
        }

        public void BrowsePath()
        {
            // The flag is reset on every browse and set again only when more than one file is
            // chosen.
            _multiplePaths = false;
            var dialog = new OpenFileDialog
            {
                Filter = $"{LocalizationHelper.GetLocalized("GeojsonFile")}|*.geojson;*.json|{LocalizationHelper.GetLocalized("Shapefiles")}|*.shp",
                CheckFileExists = true,
                Multiselect = true
            };
            if (dialog.ShowDialog() == true)
            {
                if (dialog.FileNames.Length > 1)
                {
                    _multiplePaths = true;
                    // Import splits on the same Environment.NewLine separator, so the two places
                    // must stay in step.
                    Path = string.Join(Environment.NewLine, dialog.FileNames); 
                }
                else if (dialog.FileNames.Length > 0) Path = dialog.FileNames[0];
            }
        }

        /// <summary>
        /// Being async void, its exceptions cannot reach the caller, so all failures are caught
        /// here, logged and shown in an error dialog. The file work runs in Task.Run to keep the UI
        /// responsive.
        /// </summary>
        public async void Import()
        {
            if (CanImport)
            {
                try
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData"));
                    var features = new List<DrawFeature>();
                    await Task.Run(() =>
                    {
                        // With a single selection the whole Path is one file name, even if it was
                        // typed or bound directly rather than browsed.
                        var paths = new string[] { Path };
                        if (_multiplePaths)
                        {
                            paths = Path.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); 
                        }
                        foreach (var path in paths)
                        {
                            // The extension is lowered, so ".SHP" also counts. Every other
                            // extension, including .json, goes to the GeoJSON reader.
                            if (System.IO.Path.GetExtension(path).ToLower() == ".shp")
                            {
                                features.AddRange(ImportShp(path));
                            }
                            else
                            {
                                features.AddRange(ImportGeojson(path));
                            }
                        }
                    });
                    pd.CloseDialog();
                    // The result holds the features of all files, in file order. Files that
                    // contain no supported geometry add nothing.
                    Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = features });
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanImport => CoordinateSystem != null && !string.IsNullOrEmpty(Path);


        /// <summary>
        /// Deserializes the whole file as a FeatureCollection. Features whose geometry is not a
        /// Point, LineString or Polygon (for example MultiPolygon, or no geometry) leave geometry
        /// null and are skipped.
        /// </summary>
        private List<DrawFeature> ImportGeojson(string path)
        {
            var result = new List<DrawFeature>();
            using (var reader = System.IO.File.OpenText(path))
            {
                var serializer = new JsonSerializer();
                FeatureCollection coll = (FeatureCollection)serializer.Deserialize(reader, typeof(FeatureCollection));
                foreach (var fe in coll.Features)
                {
                    IGeometry geometry = null;

                    // Convert feature to Mapsui geometry
                    if (fe.Geometry is GeoJSON.Net.Geometry.Point p)
                    {
                        // Projects from the selected source EPSG code to 3857, the web-map system
                        // the map uses.
                        geometry = p.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }
                    else if (fe.Geometry is GeoJSON.Net.Geometry.LineString l)
                    {
                        geometry = l.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }
                    else if (fe.Geometry is GeoJSON.Net.Geometry.Polygon po)
                    {
                        geometry = po.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }

                    if (geometry != null)
                    {
                        // Only a real JSON boolean true counts; a string "true" or the number 1
                        // fails the pattern and the shape stays as stored.
                        var isCircle = fe.Properties.ContainsKey("IsCircle") && fe.Properties["IsCircle"] is bool b && b;
                        if (isCircle)
                        {
                            // The circle is rebuilt after projection from the bounding box: its
                            // centre is the box centroid and its radius is half the box width. For
                            // example, a box from x=100 to x=300 gives centre x=200 and radius
                            // 100, in 3857 units.
                            geometry = new Circle { Center = geometry.BoundingBox.Centroid, Radius = geometry.BoundingBox.Width / 2 };
                        }
                        var feature = new DrawFeature
                        {
                            Geometry = geometry,
                            Name = fe.Properties.ContainsKey("Name") ? fe.Properties["Name"]?.ToString() : null,
                            Comments = fe.Properties.ContainsKey("Comments") ? fe.Properties["Comments"]?.ToString() : null
                        };
                        result.Add(feature);
                    }
                }
            }
            return result;
        }

        private List<DrawFeature> ImportShp(string path)
        {
            var result = new List<DrawFeature>();
            // Records are read one at a time with their attribute rows, and the reader is disposed
            // once the loop ends.
            using (var reader = new ShapefileDataReader(path, new NetTopologySuite.Geometries.GeometryFactory()))
            {
                while (reader.Read())
                {
                    var geometry = reader.Geometry;
                    var props = new Dictionary<string, object>();
                    for (var i = 0; i < reader.DbaseHeader.NumFields; i++)
                    {
                        var fieldName = reader.DbaseHeader.Fields[i].Name;
                        var value = reader.GetValue(i + 1); // +1 to skip geometry cell.
                        // Dictionary.Add throws on a repeated field name, which aborts the whole
                        // import through the catch in Import.
                        props.Add(fieldName, value);
                    }

                    IGeometry mapGeometry = null;

                    // Convert geometry to Mapsui geometry
                    if (geometry is Point p)
                    {
                        mapGeometry = p.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }
                    else if (geometry is LineString l)
                    {
                        mapGeometry = l.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }
                    else if (geometry is Polygon po)
                    {
                        mapGeometry = po.ToMapsui(CoordinateSystem.EpsgCode, 3857);
                    }

                    if (mapGeometry != null)
                    {
                        // This matches only when the attribute value is read back as a bool; a
                        // numeric or text field holding a true value is not treated as a circle.
                        var isCircle = props.ContainsKey("IsCircle") && props["IsCircle"] is bool b && b;
                        if (isCircle)
                        {
                            // Same reconstruction as for GeoJSON: centroid and half the width of
                            // the projected bounding box.
                            mapGeometry = new Circle { Center = mapGeometry.BoundingBox.Centroid, Radius = mapGeometry.BoundingBox.Width / 2 };
                        }
                        var feature = new DrawFeature
                        {
                            Geometry = mapGeometry,
                            Name = props.ContainsKey("Name") ? props["Name"]?.ToString() : null,
                            Comments = props.ContainsKey("Comments") ? props["Comments"]?.ToString() : null
                        };
                        result.Add(feature);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only BrowsePath sets this flag, so a Path assigned any other way is always treated as a
        /// single file.
        /// </summary>
        private bool _multiplePaths;
        private List<CoordinateSystem> _coordinateSystems;
        private CoordinateSystem _coordinateSystem;
        private string _path;
    }
}
