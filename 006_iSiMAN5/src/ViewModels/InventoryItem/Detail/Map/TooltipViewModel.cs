/*
 * Builds the list of inventory fields that a map tooltip can show, lets the user enable and
 * reorder them, and loads the chosen fields' values for one inventory item. InitDataItems filters
 * the project's data items, enables the built-in defaults, and then applies the order and enabled
 * state saved in MapTooltipSettings. After any change to an item's IsEnabled or to the collection,
 * SaveSetup writes the whole list back to the settings and reloads the values. Reloads do nothing
 * until LoadData has run once, because LoadData stores the item guid and levels that reloads
 * reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using static iSiMAN5.App.Controls.TableColumn;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    class TooltipViewModel : DialogViewModelBase
    {
        private readonly ProjectDto _project;
        /// <summary>
        /// Set by LoadData and null until then; while it is null, ReloadData does nothing.
        /// </summary>
        private Guid? _inventoryItemGuid;
        private List<LevelDto> _levels;
        private ObservableCollection<DataItem> _dataItems;
        /// <summary>
        /// Title and value pairs shown in the tooltip, one per enabled field in DataItems order;
        /// null after a failed load.
        /// </summary>
        private List<ListBoxTextItem<string>> _values;
        private int _loadVersion;

        #region Constructors

        public TooltipViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("Tooltip");
            _project = project;

            // Runs before any LoadData call, so DataItems is already filled when LoadData picks
            // the enabled columns.
            InitDataItems();
        }

        #endregion

        #region Properties

        public ObservableCollection<DataItem> DataItems
        {
            get => _dataItems;
            private set
            {
                if (Equals(DataItems, value)) return;
                _dataItems = value;
                OnPropertyChanged();
            }
        }

        public List<ListBoxTextItem<string>> Values
        {
            get => _values;
            set
            {
                if (Equals(Values, value)) return;
                _values = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public async Task LoadData(Guid inventoryItemGuid, List<LevelDto> levels)
        {
            try
            {
                Loading = true;

                _inventoryItemGuid = inventoryItemGuid;
                _levels = levels;

                var version = ++_loadVersion;
                var columns = DataItems.Where(x => x.IsEnabled).ToList();

                // The query and the data set conversion run on a thread-pool thread, and Values is
                // assigned afterwards on the calling thread.
                var values = await Task.Run(async () =>
                {
                    List<ListBoxTextItem<string>> result = null;
                    // Only the guids of this query are passed on, which limits the table data to
                    // the one stored item.
                    var query = Repository.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid == inventoryItemGuid);

                    // With no enabled fields no query runs, and Values keeps whatever it held
                    // before.
                    if (columns.Count > 0)
                    {
                        var ds = await Database.Queries.GetInventoryItemTableData(query.Select(x => x.Guid), null, null, columns: columns.Select(x => x.GetQueryOptions()).ToList());
                        try
                        {
                            var inventoryItems = InventoryItemTableDto.FromDataSet(ds, columns.Cast<IDataItem>().ToList(), _project, levels, false);

                            // Any row count other than one leaves Values unchanged.
                            if (inventoryItems.Count == 1)
                            {
                                var inventoryItem = inventoryItems.First();
                                // Each enabled column becomes one row holding its title and its
                                // display value, in DataItems order.
                                result = columns.Select(x => new ListBoxTextItem<string>(x.Title, DataExport.GetDisplayValue(x, inventoryItem))).ToList();
                            }
                        }
                        finally
                        {
                            ds?.Dispose();
                        }
                    }
                    return result;
                });

                if (values != null && version == _loadVersion)
                {
                    Values = values;
                }
            }
            catch (Exception e)
            {
                // Clearing Values on failure stops values from an earlier load from staying on
                // screen.
                Values = null;
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        public async Task RestoreDefault()
        {
            // With the settings null, InitDataItems falls back to the default enabled fields and
            // default order. The new collection replaces DataItems, and the reload shows those
            // fields.
            Program.Settings.MapTooltipSettings = null;

            InitDataItems();
            await ReloadData();
        }

        #endregion

        #region Helpers

        private async Task ReloadData()
        {
            if (_inventoryItemGuid.HasValue)
            {
                await LoadData(_inventoryItemGuid.Value, _levels);
            }
        }

        private void InitDataItems()
        {
            var ignoredTables = new List<Tables>()
            {
                Tables.Project
            };

            // Key, foreign-key, GPS and geometry columns, matched as (table, column) pairs.
            var ignoredColumns = new List<(Tables, string)>()
            {
                (Tables.InventoryItem, "Guid"),
                (Tables.InventoryItem, "LevelGuid"),
                (Tables.InventoryItem, "GpsHeight"),
                (Tables.InventoryItem, "GpsLatitude"),
                (Tables.InventoryItem, "GpsLongitude"),
                (Tables.InventoryItem, "GroupGeometry"),

                (Tables.TreeWork, "Guid"),
                (Tables.TreeWork, "InventoryItemGuid"),
                (Tables.TreeWork, "GeoTags"),

                (Tables.Pathogen, "Guid"),
                (Tables.Pathogen, "InventoryItemGuid"),

                (Tables.GroupPlantSpecies, "Guid"),
                (Tables.GroupPlantSpecies, "InventoryItemGuid")
            };

            // These items are matched by their Id, which has the form table_column.
            var ignoredIds = new List<string>()
            {
                $"{Tables.TreeWork}_{"TechnologyShortDescription"}",
                $"{Tables.TreeWork}_{"TechnologyCode"}"
            };

            // Fields enabled when nothing is saved: number, tag, species and height.
            var enabledColumns = new List<(Tables, string)>()
            {
                (Tables.InventoryItem, "Number"),
                (Tables.InventoryItem, "Tag"),
                (Tables.InventoryItem, "PlantSpeciesGuid"),
                (Tables.InventoryItem, "Height")
            };

            var items = new List<DataItem>();

            foreach (var item in DataItemHelper.GetDataItems(_project))
            {
                //skip ignored tables
                if (ignoredTables.Contains(item.DatabaseTable)) continue;

                //skip invalid items
                if (ignoredIds.Contains(item.Id)) continue;

                //skip ignored columns
                if (ignoredColumns.Contains((item.DatabaseTable, item.DatabaseColumnName))) continue;

                //set default enabled items
                if (enabledColumns.Contains((item.DatabaseTable, item.DatabaseColumnName))) item.IsEnabled = true;

                items.Add(item);
            }

            if (Program.Settings.MapTooltipSettings != null)
            {
                // index is the next front slot. Each saved item found is moved there, so saved
                // items come first in saved order and the rest keep their order after them. For
                // example, items [A, B, C] with saved [C, A] become [C, A, B].
                var index = 0;
                foreach (var itemSetup in Program.Settings.MapTooltipSettings)
                {
                    var dataItem = items.FirstOrDefault(x => x.Id == itemSetup.Id);
                    // Saved ids that match no current item are skipped and take no slot.
                    if (dataItem != null)
                    {
                        // The saved state overrides the default, so a default field such as Height
                        // can stay disabled.
                        dataItem.IsEnabled = itemSetup.IsEnabled;
                        items.Remove(dataItem);
                        items.Insert(index, dataItem);
                        index++;
                    }
                }
            }

            DataItems = items.ToObservableCollection();
            items.ForEach(x =>
            {
                // An empty property name subscribes to every property change, and
                // DataItemPropertyChanged keeps only IsEnabled. The weak event manager does not
                // let the items keep this view model alive.
                PropertyChangedEventManager.AddHandler(x, DataItemPropertyChanged, string.Empty);
            });

            // Moving, adding or removing items saves the new order and reloads the values.
            DataItems.CollectionChanged += async (o, e) =>
            {
                await SaveSetup();
            };
        }

        private async void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataItem.IsEnabled))
            {
                await SaveSetup();
            }
        }
        
        /// <summary>
        /// Replaces the whole saved setup with every item's Id and IsEnabled in the current order,
        /// including disabled items, so InitDataItems can restore both the order and the state.
        /// </summary>
        private async Task SaveSetup()
        {
            if (DataItems != null)
            {
                Program.Settings.MapTooltipSettings =
                    DataItems.Select(x => new EditorSettings() { Id = x.Id, IsEnabled = x.IsEnabled }).ToList();
                
                // Reloading after each save keeps the tooltip in step with the new selection and
                // order.
                await ReloadData();
            }
        }

        #endregion
    }
}
