/*
 * Lets the user reorder data model items and enable or disable them, then stores the result in the
 * program settings. Init loads the items from the query manager service on a worker thread. The
 * commands act on SelectedModelItems, which the view fills, and move items within ModelItems or
 * within an item's child list. Every reorder ends with SetAttributesAfterEntities, which keeps
 * attribute items behind the last non-attribute item. Save writes the top-level list to the
 * settings and resets the service's model before closing with Ok. RestoreDefault clears the
 * settings and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Windows.Tools.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.Global.Queries
{
    class ModelSettingsViewModel : DialogViewModelBase
    {
        private readonly QueryManagerService _queryManagerService;
    
        public ModelSettingsViewModel(QueryManagerService queryManagerService)
        {
            Title = LocalizationHelper.GetLocalized("ModelSettings", firstCharUpper: true);
            _queryManagerService = queryManagerService;

            // Each new SelectedModelItems collection gets a CollectionChanged handler, so the four
            // Can* properties are re-raised whenever the selection grows or shrinks, not only when
            // the collection is replaced.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedModelItems))
                {
                    if (SelectedModelItems != null)
                    {
                        SelectedModelItems.CollectionChanged += (a, b) =>
                        {
                            OnPropertyChanged(nameof(CanCheckSelected));
                            OnPropertyChanged(nameof(CanUncheckSelected));
                            OnPropertyChanged(nameof(CanMoveUp));
                            OnPropertyChanged(nameof(CanMoveDown));
                        };
                    }
                }
            };
        
            // Assigned after the handler is attached, so this first collection also gets the
            // CollectionChanged subscription; the Can* properties read Count and need a non-null
            // collection here.
            SelectedModelItems = new ObservableCollection<object>();
        }

        private ObservableCollection<ModelSettingsItem> _modelItems;
        public ObservableCollection<ModelSettingsItem> ModelItems
        {
            get => _modelItems;
            set
            {
                if (Equals(ModelItems, value))
                    return;
                _modelItems = value;
                OnPropertyChanged(nameof(ModelItems));
            }
        }

        private ObservableCollection<object> _selectedModelItems;
        public ObservableCollection<object> SelectedModelItems
        {
            get => _selectedModelItems;
            set
            {
                if (Equals(SelectedModelItems, value))
                    return;
                _selectedModelItems = value;

                OnPropertyChanged(nameof(CanCheckSelected));
                OnPropertyChanged(nameof(CanUncheckSelected));
                OnPropertyChanged(nameof(CanMoveUp));
                OnPropertyChanged(nameof(CanMoveDown));
                OnPropertyChanged(nameof(SelectedModelItems));
            }
        }

        public async void CheckSelected()
        {
            if (CanCheckSelected)
            {
                await DoSelectedChecking(true);
            }
        }

        /// <summary>
        /// All four Can* properties only check that something is selected; whether an item can
        /// actually move is decided inside DoMove.
        /// </summary>
        public bool CanCheckSelected => SelectedModelItems.Count > 0;

        public async void UncheckSelected()
        {
            if (CanUncheckSelected)
            {
                await DoSelectedChecking(false);
            }
        }

        public bool CanUncheckSelected => SelectedModelItems.Count > 0;

        public async void MoveUp()
        {
            if (CanMoveUp)
            {
                await DoMove(true);
            }
        }

        public bool CanMoveUp => SelectedModelItems.Count > 0;

        public async void MoveDown()
        {
            if (CanMoveDown)
            {
                await DoMove(false);
            }
        }

        public bool CanMoveDown => SelectedModelItems.Count > 0;

        /// <summary>
        /// The settings are cleared and the service model is reset on a worker thread, and then
        /// LoadItems fetches the list again. Loading stays true through the reload and is reset in
        /// finally, even on error.
        /// </summary>
        public async Task RestoreDefault()
        {
            try
            {
                Loading = true;

                await Task.Run(() =>
                {
                    iSiMAN5.App.Program.Settings.QueryModelSettings = null;
                    _queryManagerService.ResetModel(); //vymazu model zavisly na settings
                });

                await LoadItems(); //nacitam znovu
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// The dialog closes with Ok only if saving succeeded; on an exception the error is logged
        /// and shown, and the dialog stays open.
        /// </summary>
        public async void Save()
        {
            try
            {
                Loading = true;

                await Task.Run(() =>
                {
                    iSiMAN5.App.Program.Settings.QueryModelSettings = ModelItems.ToList();
                    _queryManagerService.ResetModel(); //vymazu model zavisly na settings
                });

                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        public async void Init()
        {
            try
            {
                Loading = true;
                await LoadItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// The control's own drop is cancelled, and the reorder is done on the bound collections
        /// instead. Only dragged items already in the target list are moved, so dragging between
        /// different parent lists changes nothing.
        /// </summary>
        public async void ItemsDragEnd(DragTreeViewItemAdvEventArgs e)
        {
            e.Cancel = true;
            e.Handled = true;

            try
            {
                ObservableCollection<ModelSettingsItem> targetCollection = null;

                // Dropping onto an item reorders that item's children; dropping onto the tree
                // itself reorders the top level.
                if (e.TargetDropItem is TreeViewItemAdv item && item.DataContext is ModelSettingsItem entity)
                {
                    targetCollection = entity.ChildItems as ObservableCollection<ModelSettingsItem>;
                }
                else if (e.TargetDropItem is TreeViewAdv)
                {
                    targetCollection = ModelItems;
                }

                if (targetCollection == null || e.DraggingItems == null)
                    return;

                var orderedEntities = e.DraggingItems
                    .Select(x => x.DataContext as ModelSettingsItem).Where(x => x != null && targetCollection.Contains(x))
                    .OrderBy(x => targetCollection.IndexOf(x)).ToList();

                bool putFirst = false;
                bool putLast = false;
                ModelSettingsItem target = null;

                // DropIndex below 1 puts the items first, and DropIndex at or past Count puts them
                // last; otherwise they go after the item at DropIndex - 1. For first and middle
                // the list is reversed, since each item is inserted at the same spot in turn.
                // Example: A B C D, drag B and D, DropIndex 1, target A. D moves from 3 to 1,
                // giving A D B C; then B moves from 2 to 1, giving A B D C.
                if (e.DropIndex < 1)
                {
                    putFirst = true;
                    orderedEntities.Reverse();
                }
                else if (e.DropIndex >= targetCollection.Count)
                {
                    putLast = true;
                }
                else
                {
                    target = targetCollection[e.DropIndex - 1];

                    orderedEntities.Reverse();
                }

                foreach (var x in orderedEntities)
                {
                    var currentIndex = targetCollection.IndexOf(x);

                    if (putFirst)
                    {
                        targetCollection.Move(currentIndex, 0);
                    }
                    else if (putLast)
                    {
                        targetCollection.Move(currentIndex, targetCollection.Count - 1);
                    }
                    else if (target != null)
                    {
                        // The target index is recomputed for each item because earlier moves shift
                        // the target. When the item sits before the slot, removing it first shifts
                        // the slot down by one. Example: A B C, move A after B: currentIndex 0,
                        // targetIndex 2 becomes 1, giving B A C.
                        var targetIndex = targetCollection.IndexOf(target) + 1;

                        if (currentIndex < targetIndex)
                        {
                            targetIndex--;
                        }

                        targetCollection.Move(currentIndex, targetIndex);
                    }
                }

                SetAttributesAfterEntities(targetCollection);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// A null list from the service leaves ModelItems null.
        /// </summary>
        private async Task LoadItems()
        {
            List<ModelSettingsItem> items = null;

            await Task.Run(() =>
            {
                items = _queryManagerService.GetModelSettings();
            });

            ModelItems = items?.ToObservableCollection();
        }

        /// <summary>
        /// Moves every attribute item that stands before the last non-attribute item to that item's
        /// old index, right behind it. Example: E1 A1 E2: E2 is at 2, A1 moves from 1 to 2, giving
        /// E1 E2 A1. Attributes already after it are not touched, and with no non-attribute item
        /// nothing moves.
        /// </summary>
        private void SetAttributesAfterEntities(ObservableCollection<ModelSettingsItem> collection)
        {
            var lastEntity = collection.LastOrDefault(x => !x.IsAttribute);

            if (lastEntity != null)
            {
                var lastEntityIndex = collection.IndexOf(lastEntity);

                var attributes = collection.Take(lastEntityIndex).Where(x => x.IsAttribute).ToList();

                foreach (var attr in attributes)
                {
                    var currentAttrIndex = collection.IndexOf(attr);
                    collection.Move(currentAttrIndex, lastEntityIndex);
                }
            }
        }

        private async Task DoSelectedChecking(bool state)
        {
            try
            {
                // Cast expects the selection to hold only ModelSettingsItem objects; any failure
                // is logged and shown.
                foreach (ModelSettingsItem entity in SelectedModelItems.Cast<ModelSettingsItem>())
                {
                    entity.IsEnabled = state;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        private async Task DoMove(bool up)
        {
            try
            {
                // Grouping by parent keeps each item inside its own list; a null parent means the
                // top-level ModelItems.
                var groupedEntities = SelectedModelItems.Cast<ModelSettingsItem>().GroupBy(x => x.ParentItem);

                foreach (var group in groupedEntities)
                {
                    ObservableCollection<ModelSettingsItem> targetCollection = null;

                    if (group.Key != null)
                    {
                        targetCollection = group.Key.ChildItems as ObservableCollection<ModelSettingsItem>;
                    }
                    else
                    {
                        targetCollection = ModelItems;
                    }

                    // Ordered by position, and reversed for moving down, so the item nearest the
                    // edge is handled first.
                    var orderedEntities = group.OrderBy(x => targetCollection.IndexOf(x)).ToList();

                    if (!up)
                    {
                        orderedEntities.Reverse();
                    }

                    foreach (var x in orderedEntities)
                    {
                        var currentIndex = targetCollection.IndexOf(x);
                        var orderedEntitiesIndex = orderedEntities.IndexOf(x);

                        // An item at rank k in the ordered group stays put once its index is k or
                        // less, so selected items pack against the edge instead of passing each
                        // other. Example: A B C D, A and C selected, moving up: A at rank 0, index
                        // 0 stays; C at rank 1, index 2 moves to 1, giving A C B D.
                        if (up && currentIndex > 0 && currentIndex > orderedEntitiesIndex)
                        {
                            targetCollection.Move(currentIndex, (currentIndex - 1));
                        }
                        else if (!up && currentIndex < (targetCollection.Count - 1) &&
                                 currentIndex < (targetCollection.Count - orderedEntitiesIndex - 1))
                        {
                            targetCollection.Move(currentIndex, (currentIndex + 1));
                        }
                    }

                    SetAttributesAfterEntities(targetCollection);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }
    }
}
