/*
 * Drives the map side panel: it builds the list of fields a tree marker label may show, keeps the
 * chosen label mode in step with the stored settings, lists serial ports for an external GPS, and
 * offers dialogs and clipboard actions tied to the parent's GPS manager. The constructor sets the
 * parent first, because the label candidates come from the parent's parent's data items. It then
 * reads the stored label list to pick the mode. Only after that does it start listening for mode
 * changes, so a later change of LabelSelection rewrites the stored label list while the startup
 * read does not. All settings read and written here live in the shared Program.Settings object.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using NaturalSort.Extension;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    /// <summary>
    /// IChild ties it to the GoogleViewModel whose GpsManager, NavigateTo and ParentWindow it uses
    /// throughout.
    /// </summary>
    internal class GoogleToolsViewModel : ViewModelBase, IChild<GoogleViewModel>
    {
        private readonly ProjectDto _project;
        /// <summary>
        /// Fields offered in the label setup dialog. InitLabelItems fills it once and nothing
        /// clears it, so it holds the parent's data items minus the excluded ones.
        /// </summary>
        private readonly List<DataItem> _treeLabelItems = new List<DataItem>();
        /// <summary>
        /// Expander states for the panel's sections; of these, only the settings section starts
        /// open.
        /// </summary>
        private bool _googleMapToolsExpanded;
        /// <summary>
        /// 0 shows the tree number, 1 the tag and 2 a custom list. It stays at 0 until
        /// LoadLabelItems sets it from the stored list.
        /// </summary>
        private int _labelSelection;
        private bool _googleMapSettingsExpanded = true;
        private bool _gpsExpanded;
        private List<SerialPortInfo> _comPorts;
        private GoogleViewModel _parent;
        private bool _treeMarkersVisible = true;

        /// <summary>
        /// Fixed baud rate choices for the external GPS port, in ascending order.
        /// </summary>
        public List<int> BaudRates { get; } = new List<int>
        {
            1200,
            2400,
            4800,
            9600,
            19200,
            38400,
            57600,
            115200,
            230400,
            460800,
            921600
        };

        public GoogleToolsViewModel(ProjectDto project, GoogleViewModel parent)
        {
            // Parent must be set before InitLabelItems runs, because that method reads
            // Parent.Parent.DataItems.
            Parent = parent;
            _project = project;
            InitLabelItems();
            LoadComPorts();
            // Attached after InitLabelItems, so the LabelSelection set by LoadLabelItems during
            // construction does not call SetTreeLabelItems, and the stored label list is left
            // untouched at startup.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(LabelSelection))
                {
                    SetTreeLabelItems();
                }
            };
        }

        public bool GoogleMapSettingsExpanded
        {
            get => _googleMapSettingsExpanded;
            set
            {
                if (_googleMapSettingsExpanded == value) return;
                _googleMapSettingsExpanded = value;
                OnPropertyChanged(nameof(GoogleMapSettingsExpanded));
            }
        }

        public bool GoogleMapToolsExpanded
        {
            get => _googleMapToolsExpanded;
            set
            {
                if (_googleMapToolsExpanded == value) return;
                _googleMapToolsExpanded = value;
                OnPropertyChanged(nameof(GoogleMapToolsExpanded));
            }
        }

        /// <summary>
        /// Set if markers for inventory trees are visible in map
        /// </summary>
        public bool TreeMarkersVisible
        {
            get => _treeMarkersVisible;
            set
            {
                if (_treeMarkersVisible == value) return;
                _treeMarkersVisible = value;
                OnPropertyChanged(nameof(TreeMarkersVisible));
            }
        }

        /// <summary>
        /// Selection of label, trough the list boxes are more complex labels
        /// 0 - Inventory tree Number (Number)
        /// 1 - Tag
        /// 2 - More items - selected ListBox items
        /// </summary>
        public int LabelSelection
        {
            get => _labelSelection;
            set
            {
                if (_labelSelection == value) return;
                _labelSelection = value;
                OnPropertyChanged(nameof(LabelSelection));
            }
        }

        /// <summary>
        /// Is list of Gps settings expanded
        /// </summary>
        public bool GpsExpanded
        {
            get => _gpsExpanded;
            set
            {
                if (_gpsExpanded == value) return;
                _gpsExpanded = value;
                OnPropertyChanged(nameof(GpsExpanded));
            }
        }

        /// <summary>
        /// List of available comports
        /// </summary>
        public List<SerialPortInfo> ComPorts
        {
            get => _comPorts;
            private set
            {
                if (Equals(ComPorts, value)) return;
                _comPorts = value;
                OnPropertyChanged(nameof(ComPorts));
            }
        }

        internal WindowViewModelBase ParentWindow => Parent.ParentWindow;

        /// <inheritdoc />
        public GoogleViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                // ParentWindow is read through Parent, so bindings to it are told of the change as
                // well.
                OnPropertyChanged(nameof(ParentWindow));
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Set Google map API key
        /// </summary>
        public async void SetApiKey()
        {
            var vm = new TextDialogViewModel
            {
                Title = LocalizationHelper.GetLocalized("EnterGoogleKeyTitle"),
                InputHint = LocalizationHelper.GetLocalized("GoogleApiKey"),
                Message = LocalizationHelper.GetLocalized("Messages.EnterGoogleApiKey")
            };
            // Only an Ok result stores the text; cancelling keeps the previous key.
            var result = await ParentWindow.ShowDialog(vm);
            if (result.Type == DialogResultType.Ok)
            {
                Program.Settings.GMApiKeyOpen = vm.Text;
            }
        }

        /// <summary>
        /// Show more settings for label items
        /// </summary>
        public async void LabelMoreMouseUp()
        {
            try
            {
                // The dialog gets the candidate fields and the stored label list. On Ok, the
                // stored list is replaced by a new list built from the dialog's items.
                var vm = new LabelSetupViewModel(_treeLabelItems, Program.Settings.GMTreeMarkersLabelItems);
                var result = await ParentWindow.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    Program.Settings.GMTreeMarkersLabelItems = vm.Items.ToList();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and shown to the user here, because nothing awaits this async
                // void method.
                Log.Error(e);
                await ParentWindow.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Go to GPS position
        /// </summary>
        public void GpsGoTo()
        {
            // Does nothing unless the GPS is on and both latitude and longitude have a value.
            if (Parent.GpsManager.Status == GpsStatus.On)
            {
                if (Parent.GpsManager.Longitude.HasValue)
                {
                    if (Parent.GpsManager.Latitude.HasValue)
                    {
                        Parent.NavigateTo(Parent.GpsManager.Latitude.Value, Parent.GpsManager.Longitude.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copy GPS position
        /// </summary>
        public void GpsCopy()
        {
            // The clipboard is cleared before the checks, so with the GPS off or without a fix it
            // is left empty.
            Clipboard.Clear();
            if (Parent.GpsManager.Status == GpsStatus.On)
            {
                if (Parent.GpsManager.Longitude.HasValue)
                {
                    if (Parent.GpsManager.Latitude.HasValue)
                    {
                        // Latitude goes on the first line and longitude on the second.
                        Clipboard.SetText(Parent.GpsManager.Latitude.Value + Environment.NewLine +
                                          Parent.GpsManager.Longitude.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Show GPS Nmea messages
        /// </summary>
        public async void GpsNmea()
        {
            try
            {
                // Logging is switched on for as long as the log dialog is open. The finally block
                // turns it off when the dialog closes or fails, even if the dialog's own Start or
                // Pause was used in between.
                Parent.GpsManager.LogNmeaMessages = true;
                var vm = new NmeaLogViewModel(Parent.GpsManager);
                await ParentWindow.ShowDialog(vm);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ParentWindow.ShowErrorDialog(e.Message);
            }
            finally
            {
                Parent.GpsManager.LogNmeaMessages = false;
            }
        }

        /// <summary>
        /// Load comports for external GPS
        /// </summary>
        public void LoadComPorts()
        {
            // Load settings
            var port = Program.Settings.MapGpsExternalPort;
            // The stored port is read before ComPorts is replaced and written back afterwards, so
            // a change made to that setting while the new list is published does not persist.
            // Ports are sorted in natural order, so COM2 comes before COM10 rather than after it.
            ComPorts = SerialPortHelper.GetAvailablePorts().OrderBy(x => x.PortName, StringComparer.CurrentCulture.WithNaturalSort()).ToList();
            //Save loaded
            Program.Settings.MapGpsExternalPort = port;
        }

        /// <summary>
        /// Init all label items
        /// </summary>
        private void InitLabelItems()
        {
            // Every field of the Project and Level tables is left out.
            var tables = new List<App.Controls.TableColumn.Tables>
            {
                App.Controls.TableColumn.Tables.Project,
                App.Controls.TableColumn.Tables.Level
            };
            // Single table and column pairs are left out. Tuple Contains compares both parts, so
            // InventoryItem Guid is excluded while a Guid column of a table not listed here stays.
            var tuples = new List<(App.Controls.TableColumn.Tables table, string column)>
            {
                (App.Controls.TableColumn.Tables.InventoryItem, "Guid"),
                (App.Controls.TableColumn.Tables.InventoryItem, "LevelGuid"),
                (App.Controls.TableColumn.Tables.InventoryItem, "Comments"),
                (App.Controls.TableColumn.Tables.InventoryItem, "GpsHeight"),
                (App.Controls.TableColumn.Tables.InventoryItem, "GpsLatitude"),
                (App.Controls.TableColumn.Tables.InventoryItem, "GpsLongitude"),
                (App.Controls.TableColumn.Tables.InventoryItem, "GroupGeometry"),
                (App.Controls.TableColumn.Tables.InventoryItem, "OwnerGuid"),

                (App.Controls.TableColumn.Tables.TreeWork, "Guid"),
                (App.Controls.TableColumn.Tables.TreeWork, "InventoryItemGuid"),
                (App.Controls.TableColumn.Tables.TreeWork, "Comments"),
                (App.Controls.TableColumn.Tables.TreeWork, "DoneDate"),
                (App.Controls.TableColumn.Tables.TreeWork, "GeoTags"),

                (App.Controls.TableColumn.Tables.Pathogen, "Guid"),
                (App.Controls.TableColumn.Tables.Pathogen, "InventoryItemGuid"),

                (App.Controls.TableColumn.Tables.GroupPlantSpecies, "Guid"),
                (App.Controls.TableColumn.Tables.GroupPlantSpecies, "InventoryItemGuid"),
            };
            // TreeWork technology fields are matched by DataItem Id, which is built from the table
            // name, an underscore and the property name, for example TreeWork_TechnologyCode.
            var strings = new List<string>
            {
                App.Controls.TableColumn.Tables.TreeWork + "_" + "TechnologyLongDescription",
                App.Controls.TableColumn.Tables.TreeWork + "_" + "TechnologyShortDescription",
                App.Controls.TableColumn.Tables.TreeWork + "_" + "TechnologyCode",
            };
            // Items that pass all three filters are kept in the order of the parent's data items.
            foreach (var item in Parent.Parent.DataItems)
            {
                if (tables.Contains(item.DatabaseTable) ||
                    strings.Contains(item.Id) ||
                    tuples.Contains((item.DatabaseTable, item.DatabaseColumnName)))
                    continue;
                _treeLabelItems.Add(item);
            }
            // The mode is set from the stored list only once the candidate list is built.
            LoadLabelItems();
        }

        /// <summary>
        /// Sets label items for tree markers
        /// </summary>
        private void SetTreeLabelItems()
        {
            // Mode 2 keeps the stored list as it is. Modes 0 and 1 replace it with a single item
            // whose Id is InventoryItem_Number or InventoryItem_Tag, discarding any custom list.
            var items = Program.Settings.GMTreeMarkersLabelItems;
            if (LabelSelection == 0)
            {
                items = new List<MarkerLabelItem>
                {
                    new MarkerLabelItem
                    {
                        Id = App.Controls.TableColumn.Tables.InventoryItem + "_" + "Number"
                    }
                };
            }
            else if (LabelSelection == 1)
            {
                items = new List<MarkerLabelItem>
                {
                    new MarkerLabelItem
                    {
                        Id = App.Controls.TableColumn.Tables.InventoryItem + "_" + "Tag"
                    }
                };
            }
            Program.Settings.GMTreeMarkersLabelItems = items;
        }

        /// <summary>
        /// Load label items and set correct list box
        /// </summary>
        private void LoadLabelItems()
        {
            // This reverses SetTreeLabelItems. A stored list of exactly one InventoryItem_Number
            // item gives 0, and exactly one InventoryItem_Tag item gives 1. Anything else, such as
            // two items or one other field, gives 2.
            var items = Program.Settings.GMTreeMarkersLabelItems;
            if (items.Count == 1)
            {
                if (items.First().Id == App.Controls.TableColumn.Tables.InventoryItem + "_" + "Number")
                {
                    LabelSelection = 0;
                    return;
                }
            }
            if (items.Count == 1)
            {
                if (items.First().Id == App.Controls.TableColumn.Tables.InventoryItem + "_" + "Tag")
                {
                    LabelSelection = 1;
                    return;
                }
            }
            LabelSelection = 2;
        }
    }
}
