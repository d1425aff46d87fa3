/*
 * Builds GIS export files from inventory items: a shapefile pair, one GeoJSON feature collection
 * or a DXF drawing. Init fills the scope options and the column groups once. Export asks for a
 * file name and runs DoExport on a worker thread. DoExport works out which columns to query and
 * which to return, loads the records through DataExport.GetExportDto, and picks a writer by file
 * extension. Each writer reprojects the stored EPSG 4326 longitude/latitude or WKB group polygons
 * into the chosen CoordinateSystem. When ExportTags is set, each writer also emits the work
 * entries' GeoTags multipoints as extra features.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.ExportImport;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using Microsoft.Win32;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using NetTopologySuite.Operation.Union;
using System.IO;
using System.Text.RegularExpressions;
using NetTopologySuite.IO;
using MapsuiPolygon = Mapsui.Geometries.Polygon;
using MapsuiPoint = Mapsui.Geometries.Point;
using MapsuiMultiPoint = Mapsui.Geometries.MultiPoint;
using WKB = Mapsui.Geometries.Geometry;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    internal class GisExportViewModel : ViewModelBase, IExportTab, IChild<ExportViewModel>
    {
        /// <summary>
        /// Scope inputs passed in by the parent; Init checks each one to decide which export
        /// options to offer, and DoExport hands them all to GetExportDto.
        /// </summary>
        private readonly ProjectDto _project;
        private readonly List<Guid> _levels;
        private readonly Dictionary<string, List<Guid>> _selectedData;
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;
        /// <summary>
        /// Set at the end of Init so that options and field groups are built only once per
        /// instance.
        /// </summary>
        private bool _inited;

        public GisExportViewModel(ExportViewModel parent, IDatabase database, ProjectDto project, List<Guid> levels,
            Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData) :
            base(database)
        {
            Title = LocalizationHelper.GetLocalized("GisExport", true);
            
            Parent = parent;

            _project = project;
            _levels = levels;
            _selectedData = selectedData;
            _filter = filter;
            _filteredData = filteredData;

            // The list is copied from KnownCrs. The preselected system is the one with EPSG code
            // 25832, or null if KnownCrs has none, in which case the RequiredLocalized property
            // starts out empty.
            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            CoordinateSystem = CoordinateSystems.Where(x => x.EpsgCode == 25832).FirstOrDefault();
        }

        private string _title;
        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private ExportViewModel _parent;
        public ExportViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        private List<ListBoxTextItem<ExportOptions>> _options;
        public List<ListBoxTextItem<ExportOptions>> Options
        {
            get => _options;
            set
            {
                if (Equals(Options, value)) return;
                _options = value;
                OnPropertyChanged(nameof(Options));
            }
        }

        private ListBoxTextItem<ExportOptions> _selectedOption;
        public ListBoxTextItem<ExportOptions> SelectedOption
        {
            get => _selectedOption;
            // CanExport depends only on this value, so its change notification is raised here as
            // well.
            set
            {
                if (Equals(SelectedOption, value)) return;
                _selectedOption = value;
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        private ObservableCollection<TableColumnGroup> _fieldGroups;
        public ObservableCollection<TableColumnGroup> FieldGroups
        {
            get => _fieldGroups;
            private set
            {
                if (Equals(FieldGroups, value)) return;
                _fieldGroups = value;
                OnPropertyChanged(nameof(FieldGroups));
            }
        }

        /// <summary>
        /// Number of enabled columns. It is refreshed whenever a column group reports a setup
        /// change.
        /// </summary>
        private int _checkedFieldsCount;
        public int CheckedFieldsCount
        {
            get => _checkedFieldsCount;
            private set
            {
                if (_checkedFieldsCount == value) return;
                _checkedFieldsCount = value;
                OnPropertyChanged(nameof(CheckedFieldsCount));
            }
        }

        private List<CoordinateSystem> _coordinateSystems;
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

        private CoordinateSystem _coordinateSystem;
        [RequiredLocalized]
        public CoordinateSystem CoordinateSystem
        {
            get => _coordinateSystem;
            set
            {
                if (Equals(_coordinateSystem, value)) return;
                 _coordinateSystem = value;
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }

        /// <summary>
        /// When true, GeoTags of work entries are written as extra point features marked WorkTag =
        /// true, and the TreeWork columns stay in the query lists.
        /// </summary>
        private bool _exportTags;
        public bool ExportTags
        {
            get => _exportTags;
            set
            {
                if (_exportTags == value) return;
                _exportTags = value;
                OnPropertyChanged(nameof(ExportTags));
            }
        }

        /// <summary>
        /// Returns false when nothing is selected, the dialog is cancelled, nothing was written, or
        /// an exception was caught; errors are logged and shown in an error dialog rather than
        /// rethrown.
        /// </summary>
        public async Task<bool> Export()
        {
            if (CanExport)
            {
                try
                {
                    var dialog = new SaveFileDialog
                    {
                        Filter = LocalizationHelper.GetLocalized("Shapefiles", true) + "|*.shp|" +
                                 LocalizationHelper.GetLocalized("GeojsonFile", true) + "|*.geojson;*.json|" +
                                 LocalizationHelper.GetLocalized("DxfFile", true) + "|*.dxf",
                        FileName = "Export.shp"
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        var progressDialog = await Parent.ShowProgressDialog(null,
                            LocalizationHelper.GetLocalized("Messages.ExportingData", true));

                        // The whole load and write runs off the UI thread. DoExport still reads
                        // view-model properties such as ExportTags and CoordinateSystem from
                        // there.
                        bool result;
                        try
                        {
                            result = await Task.Run(async () => await DoExport(dialog.FileName));
                        }
                        finally
                        {
                            progressDialog.CloseDialog();
                        }

                        // A false result means no item had usable geometry, so no file was
                        // written.
                        if (result)
                            await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved",
                                dialog.FileName));
                        else
                            await Parent.ShowInfoDialog(
                                LocalizationHelper.GetLocalized("Messages.ExportEmpty", true));

                        return result;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await Parent.ShowErrorDialog(e.Message);
                }
            }

            return false;
        }

        public bool CanExport
        {
            get { return SelectedOption != null; }
        }

        /// <summary>
        /// Project is always offered. Levels, Selected and Filtered are added only when their
        /// inputs are non-empty. Filtered is preselected when present; otherwise the second entry
        /// is preselected (Levels if present, else Selected), falling back to Project when it is
        /// the only entry.
        /// </summary>
        public async Task Init()
        {
            if (!_inited)
            {
                Options = new List<ListBoxTextItem<ExportOptions>>
                {
                    new ListBoxTextItem<ExportOptions>{Value = ExportOptions.Project, Text = LocalizationHelper.GetLocalized("ExportProject", true), ToolTip = LocalizationHelper.GetLocalized("GisExportToolTip.Project", true) },
                };

                if (_levels != null && _levels.Count > 0)
                    Options.Add(new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Levels,
                        Text = LocalizationHelper.GetLocalized("ExportLevels", true),
                        ToolTip = LocalizationHelper.GetLocalized("GisExportToolTip.Levels", true)
                    });

                if (_selectedData != null && _selectedData.Count > 0)
                    Options.Add(new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Selected,
                        Text = LocalizationHelper.GetLocalized("ExportSelected", true),
                        ToolTip = LocalizationHelper.GetLocalized("GisExportToolTip.Selected", true)
                    });

                if ((_filter != null && _filter.IsFilterSet) || (_filteredData != null && _filteredData.Count > 0))
                {
                    var option = new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Filtered,
                        Text = LocalizationHelper.GetLocalized("ExportFiltered", true),
                        ToolTip = LocalizationHelper.GetLocalized("GisExportToolTip.Filtered", true)
                    };

                    Options.Add(option);
                    SelectedOption = option;
                }
                else
                    SelectedOption = Options.Count > 1 ? Options[1] : Options.FirstOrDefault();

                InitFields();
                SetCheckedFieldsCount();

                _inited = true;
            }
        }

        /// <summary>
        /// Only configurable columns are toggled; mandatory and fixed columns keep their state.
        /// </summary>
        public void CheckAllGroups()
        {
            FieldGroups
                .SelectMany(x => x.Items)
                .Where(x => x.IsConfigurable)
                .ForEach(x => x.IsEnabled = true);
        }

        public void UnCheckAllGroups()
        {
            FieldGroups
                .SelectMany(x => x.Items)
                .Where(x => x.IsConfigurable)
                .ForEach(x => x.IsEnabled = false);
        }

        /// <summary>
        /// Marks the identity, level, type, coordinate, group geometry and crown diameter columns
        /// as always returned, because the geometry builders and the DXF circle size read those
        /// values from each item.
        /// </summary>
        private void InitFields()
        {
            var groups = TableViewModel.GetColumnGroups(_project, null).ToObservableCollection();

            // Subscribing here keeps CheckedFieldsCount in step with the user's checkbox changes.
            foreach (var group in groups)
                group.SetupChanged += GroupSetupChanged;

            var mandatoryFields = new List<(TableColumn.Tables table, string fieldName)>
            {
                (TableColumn.Tables.InventoryItem, "Guid"),
                (TableColumn.Tables.InventoryItem, "LevelGuid"),
                (TableColumn.Tables.InventoryItem, "Type"),
                (TableColumn.Tables.InventoryItem, "GpsLatitude"),
                (TableColumn.Tables.InventoryItem, "GpsLongitude"),
                (TableColumn.Tables.InventoryItem, "GroupGeometry"),
                (TableColumn.Tables.InventoryItem, "CrownDiam")
            };

            groups.SelectMany(x => x.Items).Where(x => mandatoryFields.Contains((x.DatabaseTable, x.DatabaseColumnName)))
                .ForEach(x => x.IsAlwaysInResult = true);

            FieldGroups = groups;
        }

        private void GroupSetupChanged(bool reordered)
        {
            SetCheckedFieldsCount();
        }

        private List<TableColumn> GetCheckedFields()
        {
            return FieldGroups.SelectMany(x => x.Items).Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Starts from every query column, then drops whole tables whose query columns are all
        /// always-in-result. For example, if every InventoryItem query column is mandatory, none of
        /// them is sent as a query field. The None table is never dropped. TreeWork is exempt when
        /// ExportTags is set, because DoExport has just marked GeoTags as always-in-result and
        /// would otherwise empty that table.
        /// </summary>
        private List<TableColumn> GetQueryFields()
        {
            var columns = FieldGroups.SelectMany(x => x.Items).Where(x => x.IsQueryColumn).ToList();

            foreach (var group in columns.Where(x => x.DatabaseTable != TableColumn.Tables.None && (!ExportTags || x.DatabaseTable != TableColumn.Tables.TreeWork)).GroupBy(x => x.DatabaseTable))
            {
                if (group.All(x => x.IsAlwaysInResult))
                    columns.RemoveAll(x => x.DatabaseTable == group.Key);
            }

            return columns;
        }

        /// <summary>
        /// Same table pruning as GetQueryFields, applied to the union of query columns and
        /// user-enabled columns.
        /// </summary>
        private List<TableColumn> GetResultFields()
        {
            var columns = FieldGroups.SelectMany(x => x.Items)
                .Where(x => x.IsQueryColumn || x.IsEnabled)
                .ToList();

            foreach (var group in columns.Where(x => x.DatabaseTable != TableColumn.Tables.None && (!ExportTags || x.DatabaseTable != TableColumn.Tables.TreeWork)).GroupBy(x => x.DatabaseTable))
            {
                if (group.All(x => x.IsAlwaysInResult))
                    columns.RemoveAll(x => x.DatabaseTable == group.Key);
            }
                

            return columns;
        }

        private void SetCheckedFieldsCount()
        {
            CheckedFieldsCount = GetCheckedFields().Count;
        }

        private async Task<bool> DoExport(string filename)
        {
            // This must run before the field lists are built, since their pruning reads
            // IsAlwaysInResult. It resets the flag on every export, so unticking ExportTags also
            // clears it.
            FieldGroups.SelectMany(x => x.Items).Where(x => x.DatabaseTable == TableColumn.Tables.TreeWork && x.DatabaseColumnName == "GeoTags")
                .ForEach(x => x.IsAlwaysInResult = ExportTags);

            // Only the enabled columns become attributes or label lines in the output; the result
            // and query lists only shape what GetExportDto loads.
            var checkedColumns = GetCheckedFields();
            var resultFields = GetResultFields();
            var queryFields = GetQueryFields().Cast<IDataItem>().ToList();

            var dto = await DataExport.GetExportDto(Database, SelectedOption.Value, _project, _levels, _selectedData, 
                _filter, _filteredData, resultFields.Cast<IDataItem>().ToList(), queryFields, true);

            // The comparison is case-insensitive. Any extension other than .dxf or .shp, including
            // .json or none, produces GeoJSON.
            var extension = Path.GetExtension(filename).ToLower();
            switch (extension)
            {
                case ".dxf":
                    return ExportDxf(filename, dto, checkedColumns);
                case ".shp":
                    return ExportShp(filename, dto, checkedColumns);
                default:
                    return ExportGeojson(filename, dto, checkedColumns);
            }
        }

        /// <summary>
        /// Items without geometry are skipped. Points and polygons go to separate shapefiles, so
        /// the method returns true if at least one of the two was written.
        /// </summary>
        private bool ExportShp(string filename, List<InventoryItemTableDto> data, List<TableColumn> checkedColumns)
        {
            var result = false;

            var features = new List<IFeature>();
            foreach (var item in data)
            {
                var geometry = GetShpGeometry(item);
                if (geometry != null)
                {
                    var attributes = GetShpAttributes(item, checkedColumns);

                    // The flag is added to the main features too, so they share one attribute
                    // schema with the tag features written to the same point file.
                    if (ExportTags)
                    {
                        attributes.Add("WorkTag", false);
                    }
                    
                    features.Add(new NetTopologySuite.Features.Feature(geometry, attributes));

                    if (ExportTags && item.WorkList != null)
                    {
                        // The loop runs over a copy because WorkList is cleared inside it. After
                        // clearing, the item carries only this work in Work while the tag
                        // attributes are built, and later work entries of the same item are still
                        // visited from the copy.
                        foreach (var work in item.WorkList.ToList())
                        {
                            if (!string.IsNullOrEmpty(work.GeoTags))
                            {
                                var multiPoint = WKB.GeomFromWKB(work.GeoTags.ToByteArray()) as MapsuiMultiPoint;
                                if (multiPoint != null)
                                {
                                    item.WorkList.Clear();
                                    item.Work = work;

                                    var tagAttributes = GetShpAttributes(item, checkedColumns);
                                    tagAttributes.Add("WorkTag", true);

                                    // One point feature per tag, all sharing the same attribute
                                    // table instance.
                                    foreach (var mapsuiPoint in multiPoint.Points)
                                    {
                                        features.Add(new NetTopologySuite.Features.Feature(mapsuiPoint.ToNts(4326, CoordinateSystem.EpsgCode), tagAttributes));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Features whose geometry is neither Point nor Polygon are not written to either file.
            if (features.Count > 0)
            {
                var points = features.Where(x => x.Geometry is NetTopologySuite.Geometries.Point).ToList();
                var polygons = features.Where(x => x.Geometry is NetTopologySuite.Geometries.Polygon).ToList();

                var filenameOnly = Path.GetFileNameWithoutExtension(filename);
                var path = Path.GetDirectoryName(filename);

                if (points.Count > 0)
                {
                    // The header, and so the DBF schema, comes from the first feature, which is
                    // why all features in a file need the same attribute names.
                    var shpWriter = new ShapefileDataWriter(Path.Combine(path, filenameOnly))
                    {
                        Header = ShapefileDataWriter.GetHeader(points.First(), points.Count)
                    };
                    shpWriter.Write(points);
                    result = true;
                }
                if (polygons.Count > 0)
                {
                    // The group file takes the base name plus the localized ExportGroups suffix,
                    // so it sits next to the point file and does not overwrite it.
                    var shpWriter = new ShapefileDataWriter(Path.Combine(path, filenameOnly) + LocalizationHelper.GetLocalized("ExportGroups", true))
                    {
                        Header = ShapefileDataWriter.GetHeader(polygons.First(), polygons.Count)
                    };
                    shpWriter.Write(polygons);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Single trees need both coordinates. A group needs stored WKB; a WKB value that is not a
        /// polygon makes the cast throw, and Export reports the exception.
        /// </summary>
        private Geometry GetShpGeometry(InventoryItemTableDto item)
        {
            if (item.IsSingle && item.GpsLongitude != null && item.GpsLatitude != null)
            {
                return new MapsuiPoint((double)item.GpsLongitude.Value, (double)item.GpsLatitude.Value).ToNts(4326, CoordinateSystem.EpsgCode);
            }

            if (item.IsGroup && !string.IsNullOrEmpty(item.GroupGeometry))
            {
                return ((MapsuiPolygon) WKB.GeomFromWKB(item.GroupGeometry.ToByteArray())).ToNts(4326, CoordinateSystem.EpsgCode);
            }

            return null;
        }

        /// <summary>
        /// Attribute names are made unique within one item. Null display values become empty
        /// strings so every feature has a value in every field.
        /// </summary>
        private IAttributesTable GetShpAttributes(InventoryItemTableDto item, List<TableColumn> checkedColumns)
        {
            var attributes = new Dictionary<string, object>();

            foreach (var column in checkedColumns)
            {
                var name = GetShpFieldName(column.Title, attributes.Keys.ToList());
                attributes.Add(name, DataExport.GetDisplayValue(column, item) ?? "");
            }

            return new AttributesTable(attributes);
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and underscores and cuts to 10 characters, the
        /// shapefile DBF name limit. Example: "Crown diameter" becomes "Crowndiame"; if that is
        /// taken, the suffix "1" would make 11 characters, so the name is cut to "Crowndiam" and
        /// "Crowndiam1" is returned. The next clash gives "Crowndiam2".
        /// </summary>
        private string GetShpFieldName(string fullName, List<string> usedNames)
        {
            var regex = new Regex("[^a-zA-Z0-9_]");
            
            fullName = regex.Replace(fullName, "");

            var name = fullName.Substring(0, Math.Min(10, fullName.Length));
            var suffix = "";
            var count = 1;
            while (usedNames.Contains(name + suffix))
            {
                suffix = count.ToString();
                if (name.Length + suffix.Length > 10)
                    name = name.Substring(0, Math.Min(10, name.Length - suffix.Length));
                count += 1;
            }

            return name + suffix;
        }
        
        /// <summary>
        /// Single trees become a cross and a crown circle placed as block inserts with an optional
        /// label. Groups become hatched outlines with a label. Tags become text entities. The
        /// method returns the result of Save, or false when there is nothing to draw.
        /// </summary>
        private bool ExportDxf(string filename, List<InventoryItemTableDto> data, List<TableColumn> checkedColumns)
        {
            var result = false;

            var entities = new List<EntityObject>();

            // The cross spans two units on each axis and the circle has radius one, so the insert
            // scales below set the final size directly.
            var cross = new Block("cross", new[]
            {
                new Line(new Vector2(0, 1), new Vector2(0, -1)),
                new Line(new Vector2(1, 0), new Vector2(-1, 0))
            });

            var circle = new Block("circle", new[]
            {
                new Circle(new Vector2(0, 0), 1)
            });

            foreach (var item in data)
            {
                if (item.IsSingle && item.GpsLongitude != null && item.GpsLatitude != null)
                {
                    var coords = Transformation.Transform<MapsuiPoint>(4326, CoordinateSystem.EpsgCode, new MapsuiPoint((double)item.GpsLongitude.Value, (double)item.GpsLatitude.Value));
                    // GetDistance measures a one-unit step along each axis at this point. Dividing
                    // by that distance makes one block unit equal one measured unit there. For
                    // example, if a step measures 0.5, the scale is 2.
                    var pointX = new MapsuiPoint(coords.X + 1, coords.Y);
                    var distanceX = MapsuiExtensions.GetDistance(coords, pointX, CoordinateSystem.EpsgCode);
                    var pointY = new MapsuiPoint(coords.X, coords.Y + 1);
                    var distanceY = MapsuiExtensions.GetDistance(coords, pointY, CoordinateSystem.EpsgCode);

                    var pos = new Vector3(coords.X, coords.Y, 0);
                    var scale = new Vector3(1 / distanceX, 1 / distanceY, 1 / distanceX);

                    var insert = new Insert(cross, pos);
                    insert.Scale = scale;

                    // The crown radius is half of CrownDiam, or 5 when no diameter is stored. With
                    // CrownDiam 8 and a measured step of 1, the circle scale is 4.
                    var diam = item.CrownDiam != null ? (double)item.CrownDiam / 2 : 5;
                    var scaleCircle = new Vector3(diam / distanceX, diam / distanceY, diam / distanceX);

                    var circleInsert = new Insert(circle, pos);
                    circleInsert.Scale = scaleCircle;
                    
                    entities.AddRange(new EntityObject[] {insert, circleInsert});

                    var text = GetDxfText(item, checkedColumns);
                    if (!string.IsNullOrEmpty(text))
                        entities.Add(new MText(text, pos, 1));
                }
                else if (item.IsGroup && !string.IsNullOrEmpty(item.GroupGeometry))
                {
                    if (WKB.GeomFromWKB(item.GroupGeometry.ToByteArray()) is MapsuiPolygon polygon)
                    {
                        var spolygon = Transformation.Transform<MapsuiPolygon>(4326, CoordinateSystem.EpsgCode, polygon);

                        // A non-associative line hatch bounded by a closed polyline through the
                        // polygon's main vertices in the target system.
                        var hatch = new Hatch(HatchPattern.Line, false)
                        {
                            BoundaryPaths =
                            {
                                new HatchBoundaryPath(new List<EntityObject>
                                {
                                    new LwPolyline(MapsuiExtensions.MainVertices(spolygon)
                                        .Select(x => new Vector2(x.X, x.Y)), true)
                                })
                            }
                        };

                        entities.Add(hatch);

                        var text = GetDxfText(item, checkedColumns);
                        if (!string.IsNullOrEmpty(text))
                        {
                            // The label point is found in EPSG 3857 and only then moved to the
                            // target system, so its placement does not depend on the chosen
                            // projection.
                            var labelPoint = MapsuiExtensions.GetPolyLabelPoint(Transformation.Transform<MapsuiPolygon>(4326, 3857, polygon), 1);
                            var projectedLabelPoint = Transformation.Transform<MapsuiPoint>(3857, CoordinateSystem.EpsgCode, labelPoint);
                            entities.Add(new MText(text, new Vector2(projectedLabelPoint.X, projectedLabelPoint.Y), 1));
                        }

                        if (ExportTags && item.WorkList != null)
                        {
                            foreach (var work in item.WorkList.ToList())
                            {
                                if (!string.IsNullOrEmpty(work.GeoTags))
                                {
                                    // Tag text is placed only for groups; single trees in the DXF
                                    // get no tag entities.
                                    if (WKB.GeomFromWKB(work.GeoTags.ToByteArray()) is MapsuiMultiPoint multiPoint)
                                    {
                                        var smultiPoint = Transformation.Transform<MapsuiMultiPoint>(4326, CoordinateSystem.EpsgCode, multiPoint);

                                        item.WorkList.Clear();
                                        item.Work = work;

                                        // The prefix is prepended to the text built with only
                                        // this work entry set on the item.
                                        text = LocalizationHelper.GetLocalized("GeoTag", true) + "\\P" + GetDxfText(item, checkedColumns);
                                        foreach (var mapsuiPoint in smultiPoint.Points)
                                        {
                                            entities.Add(new MText(text, new Vector2(mapsuiPoint.X, mapsuiPoint.Y), 1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (entities.Count > 0)
            {
                // Both blocks must be registered before the inserts that reference them are saved.
                var dxf = new DxfDocument(DxfVersion.AutoCad2010);
                dxf.Blocks.Add(cross);
                dxf.Blocks.Add(circle);
                dxf.AddEntity(entities);
                result = dxf.Save(filename);
            }

            return result;
        }

        /// <summary>
        /// One "Title: value" line per enabled column. Every line break from AppendLine, including
        /// the trailing one, becomes the MText paragraph code.
        /// </summary>
        private string GetDxfText(InventoryItemTableDto item, List<TableColumn> checkedColumns)
        {
            var builder = new StringBuilder();
            foreach (var column in checkedColumns)
            {
                builder.AppendLine(column.Title + ": " + DataExport.GetDisplayValue(column, item));
            }

            return builder.Replace(Environment.NewLine, "\\P").ToString();
        }

        /// <summary>
        /// Writes all features into one FeatureCollection. Unlike the shapefile, each tagged work
        /// becomes a single MultiPoint feature rather than one feature per point.
        /// </summary>
        private bool ExportGeojson(string filename, List<InventoryItemTableDto> data, List<TableColumn> checkedColumns)
        {
            var result = false;

            var features = new List<GeoJSON.Net.Feature.Feature>();
            foreach (var item in data)
            {
                var geometry = GetGeojsonGeometry(item);
                if (geometry != null)
                {
                    var attributes = GetGeojsonAttributes(item, checkedColumns);

                    if (ExportTags)
                    {
                        attributes.Add("WorkTag", false);
                    }

                    features.Add(new GeoJSON.Net.Feature.Feature(geometry, attributes));

                    if (ExportTags && item.WorkList != null)
                    {
                        // Iterates a copy because WorkList is cleared below; each tag feature's
                        // attributes are built with only that work set on the item.
                        foreach (var work in item.WorkList.ToList())
                        {
                            if (!string.IsNullOrEmpty(work.GeoTags))
                            {
                                var multiPoint = WKB.GeomFromWKB(work.GeoTags.ToByteArray()) as MapsuiMultiPoint;
                                if (multiPoint != null)
                                {
                                    item.WorkList.Clear();
                                    item.Work = work;

                                    var tagAttributes = GetGeojsonAttributes(item, checkedColumns);
                                    tagAttributes.Add("WorkTag", true);

                                    features.Add(new GeoJSON.Net.Feature.Feature(multiPoint.ToGeojson(4326, CoordinateSystem.EpsgCode), tagAttributes));
                                }
                            }
                        }
                    }
                }
            }

            if (features.Count > 0)
            {
                // CreateText overwrites an existing file. The writer is disposed even if
                // serialization throws, and the exception then reaches Export.
                using (var writer = File.CreateText(filename))
                {
                    new JsonSerializer().Serialize(writer, new GeoJSON.Net.Feature.FeatureCollection(features));
                    result = true;
                }
            }
            
            return result;
        }

        /// <summary>
        /// The same geometry rules as GetShpGeometry, so both formats skip the same items; a
        /// non-polygon group WKB throws here as well.
        /// </summary>
        private IGeometryObject GetGeojsonGeometry(InventoryItemTableDto item)
        {
            if (item.IsSingle && item.GpsLongitude != null && item.GpsLatitude != null)
                return new MapsuiPoint((double)item.GpsLongitude.Value, (double)item.GpsLatitude.Value).ToGeojson(4326, CoordinateSystem.EpsgCode);

            if (item.IsGroup && !string.IsNullOrEmpty(item.GroupGeometry))
                return ((MapsuiPolygon) WKB.GeomFromWKB(item.GroupGeometry.ToByteArray())).ToGeojson(4326, CoordinateSystem.EpsgCode);

            return null;
        }

        private Dictionary<string, object> GetGeojsonAttributes(InventoryItemTableDto item, List<TableColumn> checkedColumns)
        {
            var attributes = new Dictionary<string, object>();

            foreach (var column in checkedColumns)
            {
                var name = GetGeojsonFieldName(column.Title, attributes.Keys.ToList());
                attributes.Add(name, DataExport.GetDisplayValue(column, item) ?? "");
            }

            return attributes;
        }

        /// <summary>
        /// Keeps the full title and only appends a counter on clashes. For example, a third
        /// "Height" after "Height" and "Height1" becomes "Height2".
        /// </summary>
        private string GetGeojsonFieldName(string fullName, List<string> usedNames)
        {
            var name = fullName;
            var suffix = "";
            var count = 1;
            while (usedNames.Contains(name + suffix))
            {
                suffix = count.ToString();
                count += 1;
            }

            return name + suffix;
        }
    }
}
