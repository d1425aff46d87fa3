/*
 * Drives the standard detail view of one inventory item: it picks the group layout that matches
 * the loaded item's type, lets the user search that layout's configurable columns, and moves the
 * shared list selection to the previous or next record. Changes to ContentType, InventoryItemType
 * or any of the four group collections are passed on as change notifications for ActiveGroups,
 * SearchedColumns and the Can* flags, so the view's bindings stay in step. Save maps the edited
 * DTO onto a freshly loaded entity on a background task and may stamp the inspection date or
 * soft-delete the item. It then pushes the result to the item list, the map data and the levels
 * control. InspectedNow and RestoreDefault write through the database queries and the program
 * settings and then refresh the affected controls.
 */
using AutoMapper;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem.Detail;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using CalroNia.Wpf;
using Caliburn.Micro;
using iSiMAN5.ViewModels.Project;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.App.Controls.DragDropHandlers;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    /// Stromy
    /// </summary>
    internal partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        /// <summary>
        /// Every save runs through this aggregator, so the CanSave check and the whole write
        /// sequence happen inside its Run call, not directly in the command.
        /// </summary>
        private readonly CalroNia.Wpf.Tools.EventAggregator _saveAggregator = new CalroNia.Wpf.Tools.EventAggregator(100);
        private InventoryItemDto _loadedInventoryItem;
        /// <summary>
        /// Position of the loaded item in the list and the size of that list; CanPrevious and
        /// CanNext read only these two values, never the live list control.
        /// </summary>
        private int _loadedInventoryItemIndex;
        private int _loadedInventoryItemCount;
        private bool _presetsSaving;

        /// <summary>
        /// True from the start of Save until its finally block, including while the aggregator is
        /// still waiting to run the save.
        /// </summary>
        private bool _saving;
        private bool _suspendLoading;
        private bool _loadingCheckInProgress;

        private Guid? _workToSelect;
        private BasicViewItemBase _lastSearchedColumn;

        private bool _setupEnabled;
        private bool _viewSetupOpened;


        private string _counter;

        private BasicViewContentTypes _contentType;

        private InventoryItemTypes _inventoryItemType;

        private BasicViewItemsDropHandler _basicViewItemsDropHandler = new BasicViewItemsDropHandler();

        private bool _hasChanges;

        private string _itemErrors;

        public override InventoryItemViewType ViewType => InventoryItemViewType.Standard;

        private bool _totalResultAlert;

        private string _columnSearch;

        private bool _columnEqualsSearch;

        /// <summary>
        /// Sets up the initial customization flag, a preset collection kept sorted by name through
        /// the shared comparer, and a local handler that derives dependent properties from the
        /// class's own change notifications.
        /// </summary>
        public BasicViewModel(IDatabase database, InventoryItemDetailViewModel parent) : base(database, parent)
        {
            SetupEnabled = App.Program.Settings.CustomizeStandardView;

            Presets = new SortedObservableCollection<ViewPreset>(Comparer<ViewPreset>.Create((x, y) =>
            {
                return _comparer.Compare(x.Name, y.Name);
            }));

            // The class listens to its own notifications, so any code that raises IsValid or
            // CanSave also refreshes the properties that depend on them.
            PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(IsValid):
                        // This chains on: raising CanSave here reaches the next case, which raises
                        // CanSaveRight, so one IsValid change refreshes both save commands.
                        OnPropertyChanged(nameof(CanSave));
                        break;

                    case nameof(CanSave):
                        OnPropertyChanged(nameof(CanSaveRight));
                        break;

                    // Keeps the rename box in step with the selection; null clears the box rather
                    // than leaving the previous preset's name in it.
                    case nameof(SelectedPreset):
                        if (SelectedPreset != null)
                        {
                            NewPresetName = SelectedPreset.Name;
                        }
                        else
                        {
                            NewPresetName = null;
                        }
                        break;

                    // A rename only persists when the box differs from the selected preset. When
                    // SelectedPreset changes, NewPresetName is set to that preset's own name, so
                    // the names match and no save is triggered.
                    case nameof(NewPresetName):
                        if (SelectedPreset != null && SelectedPreset.Name != NewPresetName)
                        {
                            SelectedPreset.Name = NewPresetName;
                            SavePresets();
                        }
                        break;


                    // Either search input empties the cached matches and the last searched column,
                    // so the next read of SearchedColumns rebuilds the list from the current text
                    // and mode.
                    case nameof(ColumnSearch):
                    case nameof(ColumnEqualsSearch):
                        _searchedColumns = null;
                        _lastSearchedColumn = null;
                        break;
                }
            };

            // Subscriptions to the project detail and the global settings; both objects are owned
            // elsewhere and usually outlive this view model.
            ProjectDetail.PropertyChanged += ProjectDetail_PropertyChanged;
            App.Program.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>
        /// Copied from the CustomizeStandardView setting at construction; CanRestoreDefault depends
        /// on it, so that flag is raised as well.
        /// </summary>
        public bool SetupEnabled
        {
            get => _setupEnabled;
            private set
            {
                if (_setupEnabled == value)
                {
                    return;
                }
                _setupEnabled = value;
                OnPropertyChanged(nameof(CanRestoreDefault));
                OnPropertyChanged("SetupEnabled");
            }
        }


        public bool ViewSetupOpened
        {
            get => _viewSetupOpened;
            set
            {
                if (_viewSetupOpened == value)
                {
                    return;
                }
                _viewSetupOpened = value;
                OnPropertyChanged(nameof(ViewSetupOpened));
            }
        }


        public string Counter
        {
            get => _counter;
            private set
            {
                if (String.Equals(_counter, value, StringComparison.Ordinal))
                {
                    return;
                }
                _counter = value;
                OnPropertyChanged("Counter");
            }
        }

        /// <summary>
        /// Only the InventoryItem content type exposes groups and enables saving, inspecting and
        /// restoring, so every dependent flag is raised when it changes.
        /// </summary>
        public BasicViewContentTypes ContentType
        {
            get => _contentType;
            set
            {
                if (_contentType == value)
                {
                    return;
                }
                _contentType = value;
                OnPropertyChanged(nameof(ActiveGroups));
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveRight));
                OnPropertyChanged(nameof(CanInspectedNow));
                OnPropertyChanged(nameof(CanRestoreDefault));
                OnPropertyChanged("ContentType");
            }
        }


        /// <summary>
        /// The item type selects which of the four group collections TypeGroup and ActiveGroups
        /// return, so both are raised along with the search results.
        /// </summary>
        public InventoryItemTypes InventoryItemType
        {
            get => _inventoryItemType;
            private set
            {
                if (_inventoryItemType == value)
                {
                    return;
                }
                _inventoryItemType = value;
                _searchedColumns = null;
                OnPropertyChanged(nameof(TypeGroup));
                OnPropertyChanged(nameof(ActiveGroups));
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged("InventoryItemType");
            }
        }

        public BasicViewItemsDropHandler BasicViewItemsDropHandler
        {
            get => _basicViewItemsDropHandler;
            private set
            {
                if (Equals(_basicViewItemsDropHandler, value))
                {
                    return;
                }
                _basicViewItemsDropHandler = value;
                OnPropertyChanged(nameof(BasicViewItemsDropHandler));
            }
        }

        /// <summary>
        /// Together with IsValid and the content type this gates saving; the setter raises both
        /// save flags directly as well.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            set
            {
                if (_hasChanges == value)
                {
                    return;
                }
                _hasChanges = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveRight));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public string ItemErrors
        {
            get => _itemErrors;
            private set
            {
                if (String.Equals(_itemErrors, value, StringComparison.Ordinal))
                {
                    return;
                }
                _itemErrors = value;
                OnPropertyChanged("ItemErrors");
            }
        }




        public bool TotalResultAlert
        {
            get => _totalResultAlert;
            private set
            {
                if (_totalResultAlert == value)
                {
                    return;
                }
                _totalResultAlert = value;
                OnPropertyChanged("TotalResultAlert");
            }
        }
        #region Columns search

        public string ColumnSearch
        {
            get => _columnSearch;
            set
            {
                if (String.Equals(_columnSearch, value, StringComparison.Ordinal))
                {
                    return;
                }

                _columnSearch = value;
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged(nameof(ColumnSearch));
            }
        }

        public bool ColumnEqualsSearch
        {
            get => _columnEqualsSearch;
            set
            {
                if (_columnEqualsSearch == value)
                {
                    return;
                }

                _columnEqualsSearch = value;
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged(nameof(ColumnEqualsSearch));
            }
        }
        #endregion

        #region Map inspection layer contents specifics

        private iSiMAN5.App.Controls.Map.Gps.GpsManager _gpsManager;

        /// <summary>
        /// Taken lazily from the map view of the same parent. If that view is not a MapViewModel
        /// the result is null and the lookup is tried again on the next read.
        /// </summary>
        public iSiMAN5.App.Controls.Map.Gps.GpsManager GpsManager
        {
            get
            {
                if (_gpsManager == null)
                {
                    if (Parent.GetView(InventoryItemViewType.Map) is Map.MapViewModel map)
                    {
                        _gpsManager = map.GpsManager;
                    }
                }
                return _gpsManager;
            }
        }

        #endregion
        public ProjectDetailViewModel ProjectDetail => Parent.Parent;
        private List<BasicViewItemBase> _searchedColumns;

        /// <summary>
        /// Prohledava vsechny zatim nactene sloupce podle interpretace
        /// </summary>
        private List<BasicViewItemBase> SearchedColumns
        {
            // Results are cached until a search input changes. An empty search gives an empty
            // list. Equals mode needs the whole title to match, ignoring case; otherwise any
            // substring matches. For example, "dia" finds a column titled "Diameter" only when
            // equals mode is off.
            get
            {
                if (_searchedColumns == null)
                {
                    if (String.IsNullOrEmpty(ColumnSearch))
                    {
                        _searchedColumns = new List<BasicViewItemBase>();
                    }
                    else if (ColumnEqualsSearch)
                    {
                        // Only configurable items are searched, across all groups of the active
                        // layout. Both sides are lower-cased, so the comparison ignores case.
                        _searchedColumns = ActiveGroups.SelectMany(x => x.Items).Where(y => y.IsConfigurable && y.Title.ToLower().Equals(ColumnSearch.ToLower())).ToList();
                    }
                    else
                    {
                        _searchedColumns = ActiveGroups.SelectMany(x => x.Items).Where(y => y.IsConfigurable && y.Title.ToLower().Contains(ColumnSearch.ToLower())).ToList();
                    }
                }

                return _searchedColumns;
            }
        }

        protected BasicView _view;

        /// <summary>
        /// Link from Views to ViewModel
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            // A view of any other type leaves _view null and raises no ViewAttached event, so
            // GetView then returns null.
            _view = view as BasicView;
            if (_view != null && view is BasicView)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });
            }

        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;


        /// <summary>
        /// One layout per item type, so switching between trees, shrubs and their groups keeps each
        /// layout's state on its own.
        /// </summary>
        private ObservableCollection<InventoryItemBasicViewGroup> _treeGroups;
        private ObservableCollection<InventoryItemBasicViewGroup> _treeGroupGroups;
        private ObservableCollection<InventoryItemBasicViewGroup> _shrubGroups;
        private ObservableCollection<InventoryItemBasicViewGroup> _shrubGroupGroups;

        /// <summary>
        /// Vlastní skupiny pro strom
        /// </summary>
        public ObservableCollection<InventoryItemBasicViewGroup> TreeGroups
        {
            get => _treeGroups;
            private set
            {
                if (Equals(TreeGroups, value))
                {
                    return;
                }

                _treeGroups = value;
                OnPropertyChanged(nameof(TypeGroup));
                OnPropertyChanged(nameof(ActiveGroups));

                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged("TreeGroups");
            }
        }
        /// <summary>
        /// Vlastní skupiny pro skupinu stromů
        /// </summary>
        public ObservableCollection<InventoryItemBasicViewGroup> TreeGroupGroups
        {
            get => _treeGroupGroups;
            private set
            {
                if (Equals(TreeGroupGroups, value))
                {
                    return;
                }

                _treeGroupGroups = value;
                OnPropertyChanged(nameof(TypeGroup));
                OnPropertyChanged(nameof(ActiveGroups));

                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged("TreeGroupGroups");
            }
        }
        /// <summary>
        /// Vlastní skupiny pro keř
        /// </summary>
        public ObservableCollection<InventoryItemBasicViewGroup> ShrubGroups
        {
            get => _shrubGroups;
            private set
            {
                if (Equals(ShrubGroups, value))
                {
                    return;
                }

                _shrubGroups = value;
                OnPropertyChanged(nameof(TypeGroup));
                OnPropertyChanged(nameof(ActiveGroups));

                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged("ShrubGroups");
            }
        }
        /// <summary>
        /// Vlastní skupiny pro skupinu keřů
        /// </summary>
        public ObservableCollection<InventoryItemBasicViewGroup> ShrubGroupGroups
        {
            get => _shrubGroupGroups;
            private set
            {
                if (Equals(ShrubGroupGroups, value))
                {
                    return;
                }

                _shrubGroupGroups = value;
                OnPropertyChanged(nameof(TypeGroup));
                OnPropertyChanged(nameof(ActiveGroups));

                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged("ShrubGroupGroups");
            }
        }

        /// <summary>
        /// Vlastní aktivní skupiny
        /// </summary>
        public ObservableCollection<InventoryItemBasicViewGroup> ActiveGroups
        {
            // Outside InventoryItem content a new empty collection is returned on every read.
            // Bindings and column search then see no groups, and changes made to that collection
            // are not kept.
            get
            {
                if (ContentType == BasicViewContentTypes.InventoryItem)
                {
                    return TypeGroup;
                }
                return new ObservableCollection<InventoryItemBasicViewGroup>();
            }
            set
            {
                if (Equals(ActiveGroups, value))
                {
                    return;
                }

                // Assignments made in any other content type are dropped, although listeners are
                // still notified.
                if (ContentType == BasicViewContentTypes.InventoryItem)
                {
                    TypeGroup = value;
                }

                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged(nameof(ActiveGroups));
            }
        }

        /// <summary>
        /// Vlastní skupiny Aktivni podle typu
        /// </summary>
        private ObservableCollection<InventoryItemBasicViewGroup> TypeGroup
        {
            // Maps the item type to its collection; an unknown type yields a new empty collection
            // each time.
            get
            {
                switch (InventoryItemType)
                {
                    case InventoryItemTypes.Tree:
                        return TreeGroups;

                    case InventoryItemTypes.TreeGroup:
                        return TreeGroupGroups;

                    case InventoryItemTypes.Shrub:
                        return ShrubGroups;

                    case InventoryItemTypes.ShrubGroup:
                        return ShrubGroupGroups;

                    default:
                        return new ObservableCollection<InventoryItemBasicViewGroup>();
                }
            }
            set
            {
                if (Equals(TypeGroup, value))
                {
                    return;
                }

                // Each branch goes through the public setter, which raises its own notifications.
                // A value assigned while the type is not one of the four is discarded.
                switch (InventoryItemType)
                {
                    case InventoryItemTypes.Tree:
                        TreeGroups = value;
                        break;

                    case InventoryItemTypes.TreeGroup:
                        TreeGroupGroups = value;
                        break;

                    case InventoryItemTypes.Shrub:
                        ShrubGroups = value;
                        break;

                    case InventoryItemTypes.ShrubGroup:
                        ShrubGroupGroups = value;
                        break;
                }

                OnPropertyChanged(nameof(ActiveGroups));
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged(nameof(TypeGroup));
            }
        }

        #region Next/previous record
        /// <summary>
        /// Steps the list control's selection, not the loaded index, so the detail reloads from
        /// whatever the list now selects.
        /// </summary>
        public void Previous()
        {
            if (CanPrevious)
            {
                var currentIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
                // With several items selected, the selection is first cleared so that setting
                // SelectedIndex leaves exactly one record selected.
                if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                {
                    Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
                }
                Parent.Parent.InventoryItemListControl.SelectedIndex = currentIndex - 1;
            }
        }

        /// <summary>
        /// For example, with 5 loaded items and index 0, Previous is disabled; at index 1 it is
        /// enabled.
        /// </summary>
        public bool CanPrevious => _loadedInventoryItemCount > 0 && _loadedInventoryItemIndex > 0;

        public void Next()
        {
            if (CanNext)
            {
                var currentIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
                if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                {
                    Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
                }
                Parent.Parent.InventoryItemListControl.SelectedIndex = currentIndex + 1;
            }
        }

        /// <summary>
        /// Continuing the example, with count 5 the last valid index is 4, and 4 &lt; 4 is false,
        /// so Next is disabled on the last record. A count of 0 disables both directions.
        /// </summary>
        public bool CanNext => _loadedInventoryItemCount > 0 && _loadedInventoryItemIndex < _loadedInventoryItemCount - 1;
        #endregion
        #region Save inventory item

        /// <summary>
        /// Save inventory item
        /// </summary>
        public async Task Save()
        {
            // Any exception from the aggregator, the repository or the queries ends up in the
            // catch below; it is logged and shown, not rethrown.
            try
            {
                _saving = true;
                await _saveAggregator.Run(async () =>
                {
                    // CanSave is checked inside the aggregator run, so the value at execution time
                    // decides whether anything is written.
                    if (CanSave)
                    {
                        StartLoading();
                        // The repository work runs on a worker task. The repository is disposed at
                        // the end of the using block, after the follow-up queries and refreshes
                        // have run.
                        await Task.Run(async () =>
                        {
                            using (var repo = GetRepository())
                            {
                                // The entity is loaded with its Project and Works, so the mapping
                                // below and the multimedia prefix update have these relations
                                // available.
                                var item = repo.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Guid == _loadedInventoryItem.Guid).Include(x => x.Project).Include(x => x.Works).FirstOrDefault();
                                _loadedInventoryItem.UpdateModel(item);
                                UpdateInventoryItemValues();

                                // Inspector and date are set on the DTO before MapToModelObject,
                                // so they are saved in the same write as the user's edits.
                                if (Parent.Parent.AutoInspectionDate)
                                {
                                    _loadedInventoryItem.Inspector = App.Program.Settings.Inspector;
                                    _loadedInventoryItem.InspectionDate = DateTime.Now;
                                }

                                bool autoFellingDate = false;
                                // Automatic archiving applies only to single, active items; groups
                                // and records in other states keep their felling date unchanged.
                                if (_loadedInventoryItem.IsSingle && _loadedInventoryItem.RecordState == RecordStates.Active)
                                {
                                    // A work qualifies when its technology auto-archives and it
                                    // has a done date that the stored work lacks, either because
                                    // it is new (no ModelObject) or because its stored DoneDate is
                                    // empty. The newest qualifying done date wins: with done dates
                                    // on the 3rd and the 10th, the 10th is used.
                                    var autoArchivedWork = _loadedInventoryItem.WorkDtos.Where(x =>
                                    {
                                        if (x.TechnologyDto.AutoArchive)
                                        {
                                            if (x.DoneDate.HasValue)
                                            {
                                                if (x.ModelObject == null || !x.ModelObject.DoneDate.HasValue)
                                                {
                                                    return true;
                                                }
                                            }
                                        }

                                        return false;
                                    }).OrderByDescending(x => x.DoneDate).FirstOrDefault();
                                    if (autoArchivedWork != null)
                                    {
                                        // The felling date is stored as text in the short date
                                        // pattern of the current culture.
                                        _loadedInventoryItem.FellingDate = autoArchivedWork.DoneDate.Value.ToString("d");
                                        autoFellingDate = true;
                                    }
                                }

                                // The tag comparison is made before MapToModelObject, so it reads
                                // the model object's tag as it was loaded.
                                var tagChanged = _loadedInventoryItem.Tag != _loadedInventoryItem.ModelObject.Tag;

                                _loadedInventoryItem.MapToModelObject(repo);
                                repo.Save();


                                // The state change runs only after repo.Save has written the new
                                // felling date; the DTO's RecordState is then updated to match the
                                // database.
                                if (autoFellingDate)
                                {
                                    await Database.Queries.InventoryItemChangeState(new List<Guid> { _loadedInventoryItem.Guid }, RecordStates.Archived);
                                    _loadedInventoryItem.RecordState = RecordStates.Archived;
                                }

                                // When the tag changed, the multimedia prefix update is run for
                                // this item's project.
                                if (tagChanged)
                                {
                                    await Database.Multimedia.UpdateInventoryItemPrefix(_loadedInventoryItem.ModelObject.Project, new List<Guid> { _loadedInventoryItem.Guid });
                                }

                                // The list row, the detached map data and, when dates are stamped
                                // automatically, the inspection date name and levels control are
                                // refreshed from the saved DTO.
                                Parent.Parent.InventoryItemListControl.UpdateItem(_loadedInventoryItem);

                                //Update relevant map datas
                                Parent.RefreshDetachedMapData();

                                if (Parent.Parent.AutoInspectionDate)
                                {
                                    UpdateInspectionDateName();
                                    if (App.Program.Settings.LevelsInspection)
                                    {
                                        await Parent.Parent.LevelsControl.Refresh();
                                    }
                                }
                            }
                        });
                    }
                });

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                // StopLoading runs on every path, including when CanSave was false and
                // StartLoading was never called.
                StopLoading();
                _saving = false;
            }
        }

        /// <summary>
        /// All three conditions must hold: item content loaded, valid input, and unsaved changes.
        /// </summary>
        public bool CanSave => ContentType == BasicViewContentTypes.InventoryItem && IsValid && HasChanges;

        /// <summary>
        /// A second entry point that calls the same Save, so it obeys the same CanSave rule.
        /// </summary>
        public async Task SaveRight()
        {
            await Save();
        }
        public bool CanSaveRight => CanSave;
        #endregion

        #region Inspected new
        /// <summary>
        /// Set inspection date of inventory item to now
        /// </summary>
        public async void InspectedNow()
        {
            // The method is async void, so failures after the first await reach only the catch
            // below; callers cannot await completion.
            if (CanInspectedNow)
            {
                // CheckSaving is awaited before the inspection date is written and before the
                // progress dialog opens.
                await CheckSaving();
                var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
                try
                {
                    // The date is written through a direct query for this item's Guid, not through
                    // the DTO. The list is then refreshed so it shows the stored value.
                    await Task.Run(() =>
                    {
                        Database.Queries.InspectionDate(new List<Guid> { _loadedInventoryItem.Guid }, DateTime.Now);
                    });

                    await Parent.Parent.InventoryItemListControl.Refresh();
                    if (App.Program.Settings.LevelsInspection)
                    {
                        await Parent.Parent.LevelsControl.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }

                // The dialog is closed after the try/catch, so it closes on both success and a
                // handled error.
                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Disabled when the project stamps inspection dates automatically, since Save already sets
        /// the date in that mode.
        /// </summary>
        public bool CanInspectedNow => ContentType == BasicViewContentTypes.InventoryItem && IsValid && !ProjectDetail.AutoInspectionDate;

        #endregion

        #region Restore Default

        public async void RestoreDefault()
        {
            // Only the saved layout of the current item type is reset; the other three types keep
            // their user settings.
            if (CanRestoreDefault)
            {
                // The user settings for this type are replaced with an empty list, and the group
                // collection is rebuilt through GetViewGroups for the matching DTO type.
                switch (InventoryItemType)
                {
                    case InventoryItemTypes.Tree:
                        App.Program.Settings.UserViewTreeSettings = new List<ViewGroupSettings>();
                        TreeGroups = this.GetViewGroups<TreeDto>();
                        break;

                    case InventoryItemTypes.TreeGroup:
                        App.Program.Settings.UserViewTreeGroupSettings = new List<ViewGroupSettings>();
                        TreeGroupGroups = this.GetViewGroups<TreeGroupDto>();
                        break;

                    case InventoryItemTypes.Shrub:
                        App.Program.Settings.UserViewShrubSettings = new List<ViewGroupSettings>();
                        ShrubGroups = this.GetViewGroups<ShrubDto>();
                        break;

                    case InventoryItemTypes.ShrubGroup:
                        App.Program.Settings.UserViewShrubGroupSettings = new List<ViewGroupSettings>();
                        ShrubGroupGroups = this.GetViewGroups<ShrubGroupDto>();
                        break;
                }

                // Reloading with true brings the rebuilt layout up for the current item.
                await ReloadInventoryItem(true);
            }
        }

        /// <summary>
        /// Restoring needs customization turned on and item content loaded; SetupEnabled and
        /// ContentType both raise this flag when they change.
        /// </summary>
        public bool CanRestoreDefault => SetupEnabled && ContentType == BasicViewContentTypes.InventoryItem;

        #endregion
    }
}
