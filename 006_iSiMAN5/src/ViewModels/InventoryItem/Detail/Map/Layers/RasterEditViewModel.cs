/*
 * Edits the files, coordinate system and scale range of a raster layer for one tab of a layer edit
 * dialog. Init copies an existing layer's values into this model, or starts from a new empty
 * layer. Save validates the model and copies the values back into that layer or into a fresh copy.
 * BrowsePath writes the chosen files straight into the layer and mirrors them into Path as one
 * file per line. Init has to run first, because BrowsePath and Save both read Layer.
 */
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
    public class RasterEditViewModel : ViewModelBase, ILayerEditTab, IChild<LayerEditViewModel>
    {
        private LayerEditViewModel parent;
        private string title;
        private RasterLayer layer;
        private string path;
        /// <summary>
        /// Starting values; Init replaces them when the layer being edited carries its own.
        /// </summary>
        private int? crs = 25832;
        private string minScale;
        /// <summary>
        /// Scales are stored as the text the user typed; the int? properties below are parsed from
        /// it on every read.
        /// </summary>
        private string maxScale = "10000";
        private List<CoordinateSystem> coordinateSystems;
        private bool mBTiles;

        public RasterEditViewModel(LayerEditViewModel parent)
        {
            Parent = parent;
            Title = "Raster".GetLocalized();
            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
        }

        public LayerEditViewModel Parent
        {
            get => parent;

            private set
            {
                if (Equals(parent, value))
                {
                    return;
                }

                parent = value;

                OnPropertyChanged("Parent");
            }
        }

        public string Title
        {
            get => title;

            private set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;

                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Fixed, so the parent dialog can tell this tab handles raster sources.
        /// </summary>
        public LayerSource SourceType => LayerSource.Raster;

        public RasterLayer Layer
        {
            get => layer;

            private set
            {
                if (Equals(layer, value))
                {
                    return;
                }

                layer = value;

                // Loaded is computed from Layer, so it has to be re-announced whenever Layer
                // changes.
                OnPropertyChanged("Loaded");
                OnPropertyChanged("Layer");
            }
        }

        public bool Loaded => Layer != null;

        [RequiredLocalized]
        public string Path
        {
            get => path;

            set
            {
                if (string.Equals(path, value, StringComparison.Ordinal))
                {
                    return;
                }

                path = value;

                OnPropertyChanged("Path");
            }
        }

        [RequiredLocalized]
        public int? Crs
        {
            get => crs;

            set
            {
                // This is a nullable comparison, so assigning null when the value is already null
                // raises no notification.
                if (Crs == value)
                {
                    return;
                }

                crs = value;

                OnPropertyChanged("Crs");
            }
        }

        [Int]
        public string MinScaleString
        {
            get => minScale;

            set
            {
                if (string.Equals(minScale, value, StringComparison.Ordinal))
                {
                    return;
                }

                minScale = value;

                // MinScale has no field of its own, so a text edit must also notify the numeric
                // view that reads it.
                OnPropertyChanged("MinScale");
                OnPropertyChanged("MinScaleString");
            }
        }

        public int? MinScale
        {
            get => MinScaleString.TryConvert<int?>();

            set
            {
                if (MinScale == value)
                {
                    return;
                }

                // Routing through the string setter keeps one source of truth: MinScale = 500
                // stores "500" and raises both notifications.
                MinScaleString = value?.ToString();

                OnPropertyChanged("MinScale");
            }
        }

        [Int]
        public string MaxScaleString
        {
            get => maxScale;

            set
            {
                if (string.Equals(maxScale, value, StringComparison.Ordinal))
                {
                    return;
                }

                maxScale = value;

                OnPropertyChanged("MaxScale");
                OnPropertyChanged("MaxScaleString");
            }
        }

        public int? MaxScale
        {
            get => MaxScaleString.TryConvert<int?>();

            set
            {
                if (MaxScale == value)
                {
                    return;
                }

                // As with MinScale, a null value clears the text.
                MaxScaleString = value?.ToString();

                OnPropertyChanged("MaxScale");
            }
        }

        public List<CoordinateSystem> CoordinateSystems
        {
            get => coordinateSystems;

            set
            {
                if (Equals(CoordinateSystems, value))
                {
                    return;
                }

                coordinateSystems = value;

                OnPropertyChanged("CoordinateSystems");
            }
        }

        public bool MBTiles
        {
            get => mBTiles;

            private set
            {
                if (mBTiles == value)
                {
                    return;
                }

                mBTiles = value;

                OnPropertyChanged("MBTiles");
            }
        }

        /// <summary>
        /// Returns null when validation fails, so callers must check the result before using it.
        /// Passing clone = true fills a new RasterLayer and leaves the layer passed to Init
        /// unchanged.
        /// </summary>
        public BaseLayer Save(bool clone = false)
        {
            if (IsValid)
            {
                var result = Layer;

                if (clone)
                {
                    result = new RasterLayer();
                }

                // Copies this model's matching properties onto the target layer, the reverse of
                // the mapping done in Init.
                this.MapTo(result);
                result.ClearProvider();

                return result;
            }

            return null;
        }

        public Task Init(BaseLayer layer)
        {
            // Clearing Layer first makes the setter always fire, even when the same instance is
            // loaded again.
            Layer = null;
            MBTiles = false;

            if (layer is RasterLayer raster)
            {
                raster.MapTo(this);
                // Layer is assigned after the mapping, so Loaded only turns true once the copied
                // values are in place.
                Layer = raster;
                Path = string.Join(Environment.NewLine, Layer.Files);

                // The count check is needed because All returns true on an empty list, which would
                // wrongly mark a layer with no files as MBTiles.
                if (Layer.Files.Count > 0)
                {
                    if (Layer.Files.All(x => System.IO.Path.GetExtension(x).ToLower() == ".mbtiles"))
                    {
                        MBTiles = true;
                    }
                }
            }
            else
            {
                Layer = new RasterLayer();
            }

            Validate();

            return Task.CompletedTask;
        }

        public async void BrowsePath()
        {
            try
            {
                // With no files yet, the dialog opens on the JPEG filter, which is index 2 of the
                // four filters.
                int filterIndex = 2;

                if (Layer.Files.Count > 0)
                {
                    var x = System.IO.Path.GetExtension(Layer.Files.First()).ToLower();
                    // Filter indexes are 1-based and follow the order of the Filter string. Any
                    // other extension, including .png, selects the PNG filter.
                    filterIndex = x switch
                    {
                        ".jpg" => 2,
                        ".tif" => 3,
                        ".mbtiles" => 4,
                        _ => 1,
                    };
                }

                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|TIFF (*.tif)|*.tif|MBTiles (*.mbtiles)|*.mbtiles",
                    CheckFileExists = true,
                    Multiselect = true,
                    InitialDirectory = Layer.Files.Count == 0 ? string.Empty : System.IO.Path.GetDirectoryName(Layer.Files.First()),
                    FilterIndex = filterIndex
                };

                if (dialog.ShowDialog() == true)
                {
                    var filename = dialog.FileNames.ToList();

                    // A pick counts as MBTiles only if every file has that extension. For example,
                    // choosing a.mbtiles and b.mbtiles keeps a.mbtiles alone, while a.mbtiles plus
                    // c.png keeps both files and clears MBTiles.
                    if (filename.Count > 0 && filename.All(x => System.IO.Path.GetExtension(x).ToLower() == ".mbtiles"))
                    {
                        filename = filename.Take(1).ToList();
                        Crs = 4326;
                        MBTiles = true;
                    }
                    else
                    {
                        MBTiles = false;
                    }

                    // The layer's file list is replaced in place, so the change shows up in Layer
                    // even if Save is never called.
                    Layer.Files = filename;
                    Path = string.Join(Environment.NewLine, Layer.Files);
                }
            }
            catch (Exception e)
            {
                // The method is async void, so errors must be handled here. After reporting the
                // error, the file list and Path are reset to empty.
                Log.Error(e);
                await Parent.ShowErrorDialog(e.Message);
                Layer.Files.Clear();
                Path = null;
            }
        }
    }
}
