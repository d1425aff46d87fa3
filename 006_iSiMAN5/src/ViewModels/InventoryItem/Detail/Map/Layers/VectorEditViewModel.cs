/*
 * Backs the vector tab of a layer editor. Init either takes an existing vector layer or marks the
 * tab as new. BrowsePath lets the user pick one source file, or several when new, and builds a
 * layer object from the file extension. Save pushes the edited fields into that layer, or builds
 * one layer per selected file and hands them all to the parent. Layer, Path, _new and
 * _multiplePaths are shared by all of these steps, so Init must run before BrowsePath and Save.
 * Export and the polygon colour commands work only on a layer that is already loaded.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using iSiMAN5.App;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using Mapsui.Styles;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

#endregion

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// One tab of the parent layer editor. The parent is fixed at construction and is used for
    /// error, info and setup dialogs and for saving several layers at once.
    /// </summary>
    public class VectorEditViewModel : ViewModelBase, ILayerEditTab, IChild<LayerEditViewModel>, INotifyPropertyChanged
    {
        public VectorEditViewModel(LayerEditViewModel parent)
        {
            Parent = parent;
            Title = LocalizationHelper.GetLocalized("Vector");
            // ToList gives this editor its own list instance of the known coordinate systems for
            // the selection control.
            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            // Each pen style is paired with a localized caption. The list is sorted afterwards, so
            // the displayed order follows the caption text of the current language, not the enum
            // order.
            PenStyles = new List<ListBoxTextItem<PenStyle>>
            {
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Solid"), PenStyle.Solid),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Dash"), PenStyle.Dash),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Dot"), PenStyle.Dot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.DashDot"), PenStyle.DashDot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.DashDotDot"), PenStyle.DashDotDot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.LongDash"), PenStyle.LongDash),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.LongDashDot"), PenStyle.LongDashDot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDash"), PenStyle.ShortDash),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDashDot"), PenStyle.ShortDashDot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDashDotDot"), PenStyle.ShortDashDotDot),
                new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDot"), PenStyle.ShortDot)
            };
            // The comparer takes the caption text as its sort key, so the sort works on what the
            // user reads.
            var pscomparer = new NaturalComparer<ListBoxTextItem<PenStyle>>(x => x.Text);
            PenStyles.Sort(pscomparer);
            // Fill styles follow the same pattern: localized captions first, then a sort by
            // caption below.
            FillStyles = new List<ListBoxTextItem<FillStyle>>
            {
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Solid"), FillStyle.Solid),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.BackwardDiagonal"), FillStyle.BackwardDiagonal),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Dotted"), FillStyle.Dotted),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Cross"), FillStyle.Cross),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.DiagonalCross"), FillStyle.DiagonalCross),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.ForwardDiagonal"), FillStyle.ForwardDiagonal),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Hollow"), FillStyle.Hollow),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Horizontal"), FillStyle.Horizontal),
                new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Vertical"), FillStyle.Vertical)
            };
            var fscomparer = new NaturalComparer<ListBoxTextItem<FillStyle>>(x => x.Text);
            FillStyles.Sort(fscomparer);
        }

        private LayerEditViewModel _Parent;

        public LayerEditViewModel Parent
        {
            get => _Parent;
            // The setter is private and only the constructor assigns it, so the parent never
            // changes for the life of this tab.
            private set
            {
                if (Equals(_Parent, value)) { return; }
                _Parent = value;
                OnPropertyChanged();
            }
        }

        private string _Title;

        public string Title
        {
            get => _Title;
            private set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal)) { return; }
                _Title = value;
                OnPropertyChanged();
            }
        }


        #region layer 

        /// <summary>
        /// Set to true by Init when it gets no vector layer; nothing in this class sets it back. It
        /// turns on multi-select in the file dialog and the one-layer-per-file branch of Save.
        /// </summary>
        private bool _new;
        /// <summary>
        /// True only after the dialog returned more than one file for a new layer. In that state
        /// Path holds all file names joined by newlines, and Layer stays null.
        /// </summary>
        private bool _multiplePaths;

        /// <summary>
        /// Constant that tells the parent editor which kind of source this tab edits.
        /// </summary>
        public LayerSource SourceType => LayerSource.Vector;

        private VectorLayer _Layer;

        public VectorLayer Layer
        {
            get => _Layer;
            // Loaded and FilesInDatabaseMessage are both computed from Layer, so their change
            // events are raised here as well.
            private set
            {
                if (Equals(_Layer, value)) { return; }
                _Layer = value;
                OnPropertyChanged(nameof(Loaded));
                OnPropertyChanged(nameof(FilesInDatabaseMessage));
                OnPropertyChanged();
            }
        }

        public bool Loaded => Layer != null;

        private string _Path;

        /// <summary>
        /// Holds either one file path or, in multi-file mode, several paths separated by
        /// Environment.NewLine. FilesInDatabaseMessage shows its file name, so that message is
        /// refreshed whenever Path changes.
        /// </summary>
        [RequiredLocalized]
        public string Path
        {
            get => _Path;
            set
            {
                if (string.Equals(_Path, value, StringComparison.Ordinal)) { return; }
                _Path = value;
                OnPropertyChanged(nameof(FilesInDatabaseMessage));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts with a preset code, so a new layer already has a coordinate system; the Required
        /// validation rejects null.
        /// </summary>
        private int? _Crs = 25832;

        [RequiredLocalized]
        public int? Crs
        {
            get => _Crs;
            set
            {
                if (Nullable.Equals(Crs, value)) { return; }
                _Crs = value;
                OnPropertyChanged();
            }
        }

        private string _MinScaleString;

        /// <summary>
        /// The raw text is the stored value, so the Int validation can flag bad input while it is
        /// still text. MinScale is parsed from this text, so its change event is raised too.
        /// </summary>
        [Int]
        public string MinScaleString
        {
            get => _MinScaleString;
            set
            {
                if (string.Equals(_MinScaleString, value, StringComparison.Ordinal)) { return; }
                _MinScaleString = value;
                OnPropertyChanged(nameof(MinScale));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parsed view of MinScaleString through TryConvert. Setting 5000 writes the text "5000",
        /// and setting null clears the text.
        /// </summary>
        public int? MinScale
        {
            get => MinScaleString.TryConvert<int?>();
            set
            {
                if (Nullable.Equals(MinScale, value)) { return; }
                // Going through the string setter already raises both change events; the extra
                // raise below repeats the one for MinScale.
                MinScaleString = value?.ToString();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The maximum scale starts at 10000, while the minimum starts empty.
        /// </summary>
        private string _MaxScaleString = "10000";

        [Int]
        public string MaxScaleString
        {
            get => _MaxScaleString;
            set
            {
                if (string.Equals(_MaxScaleString, value, StringComparison.Ordinal)) { return; }
                _MaxScaleString = value;
                OnPropertyChanged(nameof(MaxScale));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as MinScale: it is read from the text, and writing it replaces the text.
        /// </summary>
        public int? MaxScale
        {
            get => MaxScaleString.TryConvert<int?>();
            set
            {
                if (Nullable.Equals(MaxScale, value)) { return; }
                MaxScaleString = value?.ToString();
                OnPropertyChanged();
            }
        }

        private List<CoordinateSystem> _CoordinateSystems;

        public List<CoordinateSystem> CoordinateSystems
        {
            get => _CoordinateSystems;
            set
            {
                if (Equals(_CoordinateSystems, value)) { return; }
                _CoordinateSystems = value;
                OnPropertyChanged();
            }
        }

        private bool _SaveToDatabase;

        public bool SaveToDatabase
        {
            get => _SaveToDatabase;
            set
            {
                if (_SaveToDatabase == value) { return; }
                _SaveToDatabase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The message appears only for a loaded layer whose files are not on the drive. It is
        /// formatted with the file name part of Path, so a path ending in roads.shp shows
        /// roads.shp. A null result means there is nothing to show.
        /// </summary>
        public string FilesInDatabaseMessage => Layer != null && Layer.IsStoredOnDrive == false
            ? LocalizationHelper.GetLocalized("VectorFilesAreStoredInDatabase", [System.IO.Path.GetFileName(Path)])
            : null;

        #endregion

        #region style

        /// <summary>
        /// Style defaults for a new layer: gray stroke, white fill, full stroke opacity and half
        /// fill opacity.
        /// </summary>
        private Color _StrokeColor = Colors.Gray;

        public Color StrokeColor
        {
            get => _StrokeColor;
            set
            {
                if (Equals(_StrokeColor, value)) { return; }
                _StrokeColor = value;
                OnPropertyChanged();
            }
        }

        private Color _FillColor = Colors.White;

        public Color FillColor
        {
            get => _FillColor;
            set
            {
                if (Equals(_FillColor, value)) { return; }
                _FillColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opacity is kept as a whole number; this class enforces no range on it.
        /// </summary>
        private int _StrokeOpacity = 100;

        public int StrokeOpacity
        {
            get => _StrokeOpacity;
            set
            {
                if (_StrokeOpacity == value) { return; }
                _StrokeOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _StrokeWidth = 1;

        public int StrokeWidth
        {
            get => _StrokeWidth;
            set
            {
                if (_StrokeWidth == value) { return; }
                _StrokeWidth = value;
                OnPropertyChanged();
            }
        }

        private int _FillOpacity = 50;

        public int FillOpacity
        {
            get => _FillOpacity;
            set
            {
                if (_FillOpacity == value) { return; }
                _FillOpacity = value;
                OnPropertyChanged();
            }
        }

        private int _SymbolSize = 10;

        public int SymbolSize
        {
            get => _SymbolSize;
            set
            {
                if (_SymbolSize == value) { return; }
                _SymbolSize = value;
                OnPropertyChanged();
            }
        }

        private bool _SymbolCenter;

        public bool SymbolCenter
        {
            get => _SymbolCenter;
            set
            {
                if (_SymbolCenter == value) { return; }
                _SymbolCenter = value;
                OnPropertyChanged();
            }
        }

        private List<ListBoxTextItem<PenStyle>> _PenStyles;

        public List<ListBoxTextItem<PenStyle>> PenStyles
        {
            get => _PenStyles;
            set
            {
                if (Equals(_PenStyles, value)) { return; }
                _PenStyles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Until Init maps an existing layer in, this holds the enum's default value.
        /// </summary>
        private PenStyle _PenStyle;

        public PenStyle PenStyle
        {
            get => _PenStyle;
            set
            {
                if (_PenStyle == value) { return; }
                _PenStyle = value;
                OnPropertyChanged();
            }
        }

        private List<ListBoxTextItem<FillStyle>> _FillStyles;

        public List<ListBoxTextItem<FillStyle>> FillStyles
        {
            get => _FillStyles;
            set
            {
                if (Equals(_FillStyles, value)) { return; }
                _FillStyles = value;
                OnPropertyChanged();
            }
        }

        private FillStyle _FillStyle;

        public FillStyle FillStyle
        {
            get => _FillStyle;
            set
            {
                if (_FillStyle == value) { return; }
                _FillStyle = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region labels

        /// <summary>
        /// Label settings are plain notifying fields. Save and Init move them to and from the layer
        /// together with everything else.
        /// </summary>
        private bool _LabelEnabled;

        public bool LabelEnabled
        {
            get => _LabelEnabled;
            set
            {
                if (_LabelEnabled == value) { return; }
                _LabelEnabled = value;
                OnPropertyChanged();
            }
        }

        private string _LabelField;

        public string LabelField
        {
            get => _LabelField;
            set
            {
                if (string.Equals(_LabelField, value, StringComparison.Ordinal)) { return; }
                _LabelField = value;
                OnPropertyChanged();
            }
        }

        private Color _LabelColor = Colors.Black;

        public Color LabelColor
        {
            get => _LabelColor;
            set
            {
                if (Equals(_LabelColor, value)) { return; }
                _LabelColor = value;
                OnPropertyChanged();
            }
        }

        private Color _LabelBorderColor = Colors.White;

        public Color LabelBorderColor
        {
            get => _LabelBorderColor;
            set
            {
                if (Equals(_LabelBorderColor, value)) { return; }
                _LabelBorderColor = value;
                OnPropertyChanged();
            }
        }

        private int _LabelFontSize = 14;

        public int LabelFontSize
        {
            get => _LabelFontSize;
            set
            {
                if (_LabelFontSize == value) { return; }
                _LabelFontSize = value;
                OnPropertyChanged();
            }
        }

        private int _LabelOpacity = 80;

        public int LabelOpacity
        {
            get => _LabelOpacity;
            set
            {
                if (_LabelOpacity == value) { return; }
                _LabelOpacity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as a plain number with a default of 2; no range check is done here.
        /// </summary>
        private int _LabelPosition = 2;

        public int LabelPosition
        {
            get => _LabelPosition;
            set
            {
                if (_LabelPosition == value) { return; }
                _LabelPosition = value;
                OnPropertyChanged();
            }
        }

        private int _LabelDistance;

        public int LabelDistance
        {
            get => _LabelDistance;
            set
            {
                if (_LabelDistance == value) { return; }
                _LabelDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same string-backed pattern as the layer scales, so the Int validation can flag invalid
        /// input.
        /// </summary>
        private string _LabelMinScaleString;

        [Int]
        public string LabelMinScaleString
        {
            get => _LabelMinScaleString;
            set
            {
                if (string.Equals(_LabelMinScaleString, value, StringComparison.Ordinal)) { return; }
                _LabelMinScaleString = value;
                OnPropertyChanged(nameof(LabelMinScale));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parsed from LabelMinScaleString; writing it replaces the text, and null clears it.
        /// </summary>
        public int? LabelMinScale
        {
            get => LabelMinScaleString.TryConvert<int?>();
            set
            {
                if (Nullable.Equals(LabelMinScale, value)) { return; }
                LabelMinScaleString = value?.ToString();
                OnPropertyChanged();
            }
        }

        private string _LabelMaxScaleString;

        [Int]
        public string LabelMaxScaleString
        {
            get => _LabelMaxScaleString;
            set
            {
                if (string.Equals(_LabelMaxScaleString, value, StringComparison.Ordinal)) { return; }
                _LabelMaxScaleString = value;
                OnPropertyChanged(nameof(LabelMaxScale));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parsed from LabelMaxScaleString; writing it replaces the text, and null clears it.
        /// </summary>
        public int? LabelMaxScale
        {
            get => LabelMaxScaleString.TryConvert<int?>();
            set
            {
                if (Nullable.Equals(LabelMaxScale, value)) { return; }
                LabelMaxScaleString = value?.ToString();
                OnPropertyChanged();
            }
        }

        #endregion

        #region interface

        /// <summary>
        /// Returns null when validation fails, when several new files were saved as separate
        /// layers, or when nothing is loaded. Otherwise it returns the loaded layer or a copy,
        /// filled from this editor.
        /// </summary>
        public BaseLayer Save(bool clone = false)
        {
            if (IsValid == false) return null;

            // Several new files never produce a return value: each file becomes its own layer, and
            // the parent saves them all. With clone set, this branch is skipped, and because Layer
            // is null in multi-file mode, Save then falls through to null.
            if (_new && _multiplePaths && clone == false)
            {
                // BrowsePath joined the names with Environment.NewLine, so splitting on it
                // recovers the list; empty entries from stray line breaks are dropped.
                var paths = Path.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                CreateMultipleLayers(paths);
                return null;
            }

            if (_multiplePaths == false && Layer != null)
            {
                // With clone set, the settings go into an instance obtained through GetNew from
                // the loaded layer's runtime type, and the loaded layer itself is not written to.
                var layer = clone ? Layer.GetType().GetNew<VectorLayer>() : Layer;
                // MapTo runs from this editor to the layer; Init runs it the other way round.
                this.MapTo(layer);
                // The files are stored through the returned layer. The flag is then reset, so a
                // later Save does not store them again; a copy leaves it set for the loaded Layer.
                if (SaveToDatabase)
                {
                    layer.SaveVectorFilesToDatabase();
                    if (!clone) SaveToDatabase = false;
                }

                return layer;
            }

            return null;
        }

        public Task Init(BaseLayer layer)
        {
            // Clearing Layer first means a layer from an earlier Init never survives a call with a
            // different or null argument.
            Layer = null;
            if (layer is VectorLayer vl)
            {
                vl.MapTo(this);
                Layer = vl;
            }
            else
            {
                // Any non-vector value, including null, makes this a new layer, which allows
                // multi-select later.
                _new = true;
            }

            // Recomputes validation over the values that were just mapped in, or over the defaults
            // for a new layer.
            Validate();
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// An async void handler, so all failures are caught and reported inside it. Multi-file
        /// mode is reset first, so a single new pick replaces an earlier multi-selection.
        /// </summary>
        public async void BrowsePath()
        {
            try
            {
                _multiplePaths = false;

                // FilterIndex is 1-based and follows the order of the filter string below: 1
                // shapefile, 2 GeoJSON, 3 DXF. The first current path picks the preset, so
                // roads.json selects 2; any other extension keeps 1.
                var filterIndex = 1;
                var dir = string.Empty;
                var filename = string.Empty;
                if (string.IsNullOrEmpty(Path) == false)
                {
                    var paths = Path.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    if (paths.Length > 0)
                    {
                        dir = System.IO.Path.GetDirectoryName(paths[0]);
                        filename = paths[0];
                        switch (System.IO.Path.GetExtension(paths[0]).ToLower())
                        {
                            case ".geojson":
                            case ".json":
                                filterIndex = 2;
                                break;
                            case ".dxf":
                                filterIndex = 3;
                                break;
                        }
                    }
                }

                // CheckFileExists stops the user from choosing a name that does not exist, and
                // multi-select is offered only for new layers.
                var dialog = new OpenFileDialog
                {
                    Filter = LocalizationHelper.GetLocalized("Shapefiles") + "|*.shp|"
                             + LocalizationHelper.GetLocalized("GeojsonFile") + "|*.geojson;*.json|"
                             + LocalizationHelper.GetLocalized("DxfFile") + "|*.dxf",
                    CheckFileExists = true,
                    Multiselect = _new,
                    FileName = filename,
                    InitialDirectory = dir,
                    FilterIndex = filterIndex
                };

                if (dialog.ShowDialog() == true)
                {
                    // Any previous layer is dropped once the user confirms. A multi-file pick
                    // therefore leaves Layer null until Save creates the layers.
                    Layer = null;
                    if (_new && dialog.FileNames.Length > 1)
                    {
                        _multiplePaths = true;
                        Path = string.Join(Environment.NewLine, dialog.FileNames);
                    }
                    else if (dialog.FileNames.Length > 0)
                    {
                        Path = dialog.FileNames[0];

                        // The concrete layer type comes from the file extension. The path is also
                        // written into the layer, where Export later reads it.
                        Layer = CreateLayer(Path);
                        Layer.Path = Path;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await Parent.ShowErrorDialog(ex.Message);
                // Clearing Path after a failure makes the Required validation mark the field as
                // empty.
                Path = null;
            }
        }


        /// <summary>
        /// Works only for layers whose files are held in the database. The stored bytes are written
        /// to a temp file and opened as a ZIP archive. Each entry is extracted next to the chosen
        /// target under the chosen base name with the entry's own extension, so a target of
        /// roads.shp with entries a.shp and a.dbf gives roads.shp and roads.dbf.
        /// </summary>
        public async Task Export()
        {
            try
            {
                if (Layer == null || Layer.IsStoredOnDrive) return;

                SaveFileDialog dialog = new SaveFileDialog
                {
                    FileName = System.IO.Path.GetFileName(Layer.Path),
                    Filter = LocalizationHelper.GetLocalized("Shapefiles") + "|*.shp|"
                             + LocalizationHelper.GetLocalized("GeojsonFile") + "|*.geojson;*.json|"
                             + LocalizationHelper.GetLocalized("DxfFile") + "|*.dxf"
                };
                if (dialog.ShowDialog() == true)
                {
                    // The progress dialog is shown before the background work starts and is closed
                    // when that work completes.
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                    // The file writing and extraction run on a worker thread so the UI thread is
                    // not blocked.
                    try
                    {
                    await Task.Run(() =>
                    {
                        // A fresh temp folder per export keeps the archive copy apart from the
                        // chosen target folder.
                        var src = System.IO.Path.Combine(Io.CreateTempFolder(Program.TempDir), dialog.SafeFileName);
                        File.WriteAllBytes(src, Layer.VectorFile);
                        var dir = System.IO.Path.GetDirectoryName(dialog.FileName);
                        var name = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);
                        using var archive = ZipFile.OpenRead(src);
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            var ext = System.IO.Path.GetExtension(entry.Name);
                            var file = System.IO.Path.Combine(dir, name + ext);
                            // ExtractToFile without the overwrite flag throws when the target file
                            // already exists; the catch below reports that as an error dialog.
                            entry.ExtractToFile(file);
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", [dialog.FileName]));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await Parent.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Builds the colour table for the setup dialog. Every current value of the chosen field is
        /// listed with its saved colour, or Transparent if it has none. Saved colours for values no
        /// longer present are kept as well.
        /// </summary>
        public async void PolygonBackgroundColors()
        {
            try
            {
                // Without a chosen field there are no values to colour, so nothing is shown.
                if (string.IsNullOrEmpty(Layer.PolygonBackgroundField)) return;

                var values = Layer.GetUniquePolygonBackgroundFieldValues();
                var vals = new Dictionary<string, Color>();

                foreach (var value in values)
                {
                    if (Layer.PolygonBackgroundColors.ContainsKey(value))
                    {
                        vals.Add(value, Layer.PolygonBackgroundColors[value]);
                    }
                    else
                    {
                        vals.Add(value, Colors.Transparent);
                    }
                }

                // Adds saved colours whose values were not found in the data this time, so their
                // colours are not lost when the dialog result is stored.
                foreach (var value in Layer.PolygonBackgroundColors.Keys)
                {
                    if (vals.ContainsKey(value) == false)
                    {
                        vals.Add(value, Layer.PolygonBackgroundColors[value]);
                    }
                }

                var vm = new PolygonBackgroundSetupViewModel(vals);
                var res = await Parent.ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    var data = vm.GetSetup();
                    // Transparent means "no colour": a result of {A: red, B: Transparent} is
                    // stored as {A: red}.
                    data.Remove(x => x.Value == Colors.Transparent);
                    Layer.PolygonBackgroundColors = data;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await Parent.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Only the field is cleared; this method leaves PolygonBackgroundColors unchanged.
        /// </summary>
        public void PolygonBackgroundClear()
        {
            Layer.PolygonBackgroundField = null;
        }

        #region private 

        /// <summary>
        /// Each file gets its own layer carrying this editor's settings, its own path, and a name
        /// taken from the file name without extension (roads.shp gives roads). All layers go to the
        /// parent in one call. SaveToDatabase is reset only after the loop, so every file in the
        /// batch is stored.
        /// </summary>
        private void CreateMultipleLayers(string[] paths)
        {
            var layers = new List<BaseLayer>();
            foreach (var path in paths)
            {
                var layer = CreateLayer(path);
                this.MapTo(layer);
                layer.Path = path;
                layer.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                if (SaveToDatabase)
                {
                    layer.SaveVectorFilesToDatabase();
                }

                layers.Add(layer);
            }

            SaveToDatabase = false;
            Parent.Save(layers);
        }

        /// <summary>
        /// Chooses the type by lower-cased extension. Anything other than .dxf or .shp, including
        /// .geojson and .json, becomes a GeojsonLayer.
        /// </summary>
        private VectorLayer CreateLayer(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLower())
            {
                case ".dxf":
                    return new DxfLayer();

                case ".shp":
                    return new ShapefileLayer();

                default:
                    return new GeojsonLayer();
            }
        }

        #endregion
    }
}
