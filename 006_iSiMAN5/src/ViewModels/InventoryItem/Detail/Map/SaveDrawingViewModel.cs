/*
 * Two map dialogs. The first exports the drawn features, either all of them or only the selection,
 * to a file the user picks. A .shp name writes shapefiles, and any other name writes one GeoJSON
 * FeatureCollection; each geometry is reprojected from EPSG 3857 into the chosen coordinate
 * system, and the export runs on a worker task behind a progress dialog. The second lets the user
 * pick a coordinate system for world files and returns it as the dialog result. Both raise
 * CanSave's change notice from the setters it depends on.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Geometries;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map {
    [SuppressMessage("ReSharper", "AsyncVoidMethod", Justification = "Button command")]
    internal class SaveDrawingViewModel : DialogViewModelBase {
        /// <summary>
        /// All drawn features, exported when the Project option is chosen.
        /// </summary>
        private readonly List<DrawFeature> _features;
        /// <summary>
        /// Features selected on the map; may be null or empty, in which case only the Project
        /// option is offered.
        /// </summary>
        private readonly List<DrawFeature> _selectedFeatures;
        private List<ListBoxTextItem<ExportOptions>> options;
        private ListBoxTextItem<ExportOptions> selectedOption;
        private List<CoordinateSystem> coordinateSystems;
        private CoordinateSystem coordinateSystem;

        public SaveDrawingViewModel(List<DrawFeature> features, List<DrawFeature> selectedFeatures) {
            Title = LocalizationHelper.GetLocalized("SaveDrawing");
            _features = features;
            _selectedFeatures = selectedFeatures;

            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            // Preselects EPSG 25832; if the known list lacks it the value stays null and CanSave
            // is false until the user picks one.
            CoordinateSystem = CoordinateSystems.Where(x => x.EpsgCode == 25832).FirstOrDefault();

            Options = new List<ListBoxTextItem<ExportOptions>> {
                new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Project,
                    Text = LocalizationHelper.GetLocalized("SaveDrawingAll"),
                    ToolTip = LocalizationHelper.GetLocalized("SaveDrawingToolTip.All")
                }
            };
            // The Selected option is added only when something is selected, so with an empty or
            // null selection only Project can be chosen.
            if(_selectedFeatures != null && _selectedFeatures.Count > 0) {
                Options.Add(new ListBoxTextItem<ExportOptions> {
                    Value = ExportOptions.Selected,
                    Text = LocalizationHelper.GetLocalized("SaveDrawingSelected"),
                    ToolTip = LocalizationHelper.GetLocalized("SaveDrawingToolTip.Selected")
                });
            }
            // Project is always first, so a fresh dialog is ready to save whenever a coordinate
            // system was preselected.
            SelectedOption = Options.FirstOrDefault();
        }

        public List<ListBoxTextItem<ExportOptions>> Options {
            get => options;
            set {
                if(Equals(Options, value))
                    return;
                options = value;
                OnPropertyChanged(nameof(Options));
            }
        }

        public ListBoxTextItem<ExportOptions> SelectedOption {
            get => selectedOption;
            set {
                if(Equals(SelectedOption, value))
                    return;
                selectedOption = value;
                // CanSave depends on this value, so its notice is raised too.
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        public List<CoordinateSystem> CoordinateSystems {
            get => coordinateSystems;
            set {
                if(Equals(CoordinateSystems, value))
                    return;
                coordinateSystems = value;
                OnPropertyChanged(nameof(CoordinateSystems));
            }
        }

        public CoordinateSystem CoordinateSystem {
            get => coordinateSystem;
            set {
                if(Equals(coordinateSystem, value))
                    return;
                coordinateSystem = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }

        /// <summary>
        /// Async void because it runs as a button command. Exceptions from the file dialog, the
        /// export task or the info dialog land in the catch below instead of escaping.
        /// </summary>
        public async void Save() {
            if(!CanSave)
                return;
            try {
                // Display save file dialog
                var dialog = new SaveFileDialog {
                    Filter = LocalizationHelper.GetLocalized("GeojsonFile") + "|*.geojson;*.json|" + LocalizationHelper.GetLocalized("Shapefiles") + "|*.shp",
                    FileName = LocalizationHelper.GetLocalized("DrawingFilename") + ".geojson"
                };
                // Cancelling the file dialog ends the method and leaves this dialog open.
                if(dialog.ShowDialog() == true) {
                    // Display progress dialog
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));
                    // Run export in a new task
                    await Task.Run(() => {
                        // Lowercased, so "Drawing.SHP" also writes shapefiles; every other
                        // extension, including none, produces GeoJSON.
                        var ext = System.IO.Path.GetExtension(dialog.FileName).ToLower();
                        // Only the Selected option uses the map selection; every other option
                        // exports all features.
                        var selected = SelectedOption.Value == ExportOptions.Selected ?
                            _selectedFeatures : _features;
                        // Shapefile
                        if(ext == ".shp")
                            SaveShp(dialog.FileName, selected);
                        // Geojson
                        else
                            SaveGeojson(dialog.FileName, selected);
                    });
                    // Close progress dialog
                    pd.CloseDialog(null);
                    // Show info
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                    // Close drawing dialog
                    Controller.CloseDialog(null);
                }
            }
            catch(System.Exception e) {
                // Failures are logged and shown, and this dialog stays open so the user can try
                // again.
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Save needs both an export option and a target coordinate system.
        /// </summary>
        public bool CanSave => SelectedOption != null && CoordinateSystem != null;

        #region Export methods

        /// <summary>
        /// Converts each drawn geometry to NTS and writes one shapefile set per geometry type,
        /// since a shapefile holds a single geometry type.
        /// </summary>
        private void SaveShp(string filename, List<DrawFeature> data) {
            var features = new List<IFeature>();
            foreach(var f in data) {
                Geometry geom = null;
                // Geometry types other than point, line, circle and polygon leave geom null and
                // are skipped below.
                if(f.Geometry is Mapsui.Geometries.Point p)
                    geom = p.ToNts(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Mapsui.Geometries.LineString line)
                    geom = line.ToNts(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Circle circle)
                    geom = circle.Clone().ToNts(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Mapsui.Geometries.Polygon poly)
                    geom = poly.ToNts(3857, CoordinateSystem.EpsgCode);
                if(geom == null)
                    continue;
                // Null texts become empty strings here, whereas the GeoJSON export writes them as
                // null.
                features.Add(new NetTopologySuite.Features.Feature(geom, new AttributesTable(new Dictionary<string, object> {
                    {"Name", f.Name ?? "" },
                    {"Comments", f.Comments ?? "" },
                    {"Dimensions", f.Dimensions ?? "" },
                    {"IsCircle", f.IsCircle },
                })));
            }
            // With nothing convertible, no file is written at all.
            if(features.Count > 0) {
                var points = features.Where(x => x.Geometry is NetTopologySuite.Geometries.Point).ToList();
                var lines = features.Where(x => x.Geometry is NetTopologySuite.Geometries.LineString).ToList();
                // Converted geometries that are none of these three types are left out of the
                // shapefiles.
                var polygons = features.Where(x => x.Geometry is NetTopologySuite.Geometries.Polygon).ToList();
                // Drops the chosen extension so each geometry type gets its own name: for
                // plan.shp, the points go to plan followed by the localized points suffix, in the
                // same folder.
                var fileBase = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename), System.IO.Path.GetFileNameWithoutExtension(filename));
                // Save points
                if(points.Count > 0) {
                    // GetHeader builds the attribute table layout from the first feature and the
                    // record count, which works because every feature carries the same four
                    // attributes set above.
                    var shp = new ShapefileDataWriter(fileBase + LocalizationHelper.GetLocalized("DrawingFilenamePoints")) {
                        Header = ShapefileDataWriter.GetHeader(points.First(), points.Count)
                    };
                    shp.Write(points);
                }
                // Save lines
                if(lines.Count > 0) {
                    var shp = new ShapefileDataWriter(fileBase + LocalizationHelper.GetLocalized("DrawingFilenameLines")) {
                        Header = ShapefileDataWriter.GetHeader(lines.First(), lines.Count)
                    };
                    shp.Write(lines);
                }
                // Save polygons
                if(polygons.Count > 0) {
                    var shp = new ShapefileDataWriter(fileBase + LocalizationHelper.GetLocalized("DrawingFilenamePolygons")) {
                        Header = ShapefileDataWriter.GetHeader(polygons.First(), polygons.Count)
                    };
                    shp.Write(polygons);
                }
            }
        }

        /// <summary>
        /// Builds a GeoJSON.Net feature for each supported geometry, with the same four properties,
        /// and serializes them all as one FeatureCollection.
        /// </summary>
        private void SaveGeojson(string filename, List<DrawFeature> data) {
            var features = new List<GeoJSON.Net.Feature.Feature>();
            foreach (var f in data)
            {
                IGeometryObject geom = null;
                if(f.Geometry is Mapsui.Geometries.Point p)
                    geom = p.ToGeojson(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Mapsui.Geometries.LineString line)
                    geom = line.ToGeojson(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Circle circle)
                    geom = circle.Clone().ToGeojson(3857, CoordinateSystem.EpsgCode);
                else if(f.Geometry is Mapsui.Geometries.Polygon poly)
                    geom = poly.ToGeojson(3857, CoordinateSystem.EpsgCode);
                if(geom == null)
                    continue;
                features.Add(new GeoJSON.Net.Feature.Feature(geom, new Dictionary<string, object> {
                    {"Name", f.Name},
                    {"Comments", f.Comments},
                    {"Dimensions", f.Dimensions},
                    {"IsCircle", f.IsCircle},
                }));
            }
            // CreateText overwrites an existing file; the using block closes it even when
            // serialization fails.
            using(var file = System.IO.File.CreateText(filename)) {
                var serializer = new JsonSerializer();
                serializer.Serialize(file, new GeoJSON.Net.Feature.FeatureCollection(features));
            }
        }

        #endregion
    }

    /// <summary>
    /// Dialog that only picks a coordinate system for world files and hands it back as the Ok
    /// result.
    /// </summary>
    internal class ChooseCrsViewModel : DialogViewModelBase {
        private List<CoordinateSystem> coordinateSystems;
        private CoordinateSystem coordinateSystem;

        public ChooseCrsViewModel() {
            Title = LocalizationHelper.GetLocalized("WorldFileCrs");
            // EPSG 4326 is left out of the choices and 3857 is preselected; if 3857 is missing,
            // CanSave is false until the user picks one.
            CoordinateSystems = CoordinateSystem.KnownCrs.Where(x => x.EpsgCode != 4326).ToList();
            CoordinateSystem = CoordinateSystems.Where(x => x.EpsgCode == 3857).FirstOrDefault();
        }

        public List<CoordinateSystem> CoordinateSystems {
            get => coordinateSystems;
            set {
                if(Equals(CoordinateSystems, value))
                    return;
                coordinateSystems = value;
                OnPropertyChanged(nameof(CoordinateSystems));
            }
        }

        public CoordinateSystem CoordinateSystem {
            get => coordinateSystem;
            set {
                if(Equals(coordinateSystem, value))
                    return;
                coordinateSystem = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }

        public async void Save() {
            if(!CanSave)
                return;
            try {
                // The chosen CoordinateSystem travels to the caller as the result's Data.
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = CoordinateSystem });
            }
            catch(System.Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanSave => CoordinateSystem != null;
    }
}
