/*
 * Drives the item detail panel: it keeps four views (basic, table, map, multimedia), tracks which
 * one is active and keeps them loaded with the current list selection. The parent's item list
 * reports selection changes, and LoadInventoryItem then feeds the active view, every detached view
 * and the parent's media preview. Changing ActiveView runs a handler set in the constructor. That
 * handler hides the item list while the table view is active, finalizes the previous view and
 * reloads. Views can be removed and re-added, but only from the fixed set built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia;
using iSiMAN5.ViewModels.Project.Detail;
using MahApps.Metro.IconPacks;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.InventoryItem
{
    public class InventoryItemDetailViewModel : Base.ViewModelBase, iSiMAN5.ViewModels.Interfaces.IChild<ProjectDetailViewModel>
    {
        #region private variables

        /// <summary>
        /// Every load in LoadInventoryItem goes through this one instance via Run.
        /// </summary>
        private readonly CalroNia.Wpf.Tools.EventAggregator _loadAggregator = new CalroNia.Wpf.Tools.EventAggregator(0);
        /// <summary>
        /// Holds all four views for the whole lifetime, even after they are removed from Views.
        /// GetView and AddView look here.
        /// </summary>
        private readonly List<InventoryItemViewBase> _allViews = new List<InventoryItemViewBase>();
        private ProjectDetailViewModel _parent;
        /// <summary>
        /// The view that was active when the ActiveView handler last ran, so the handler can tell a
        /// real switch and finalize the view being left.
        /// </summary>
        private InventoryItemViewBase _lastActiveView;
        private InventoryItemViewBase _activeView;
        private ObservableCollection<InventoryItemViewBase> _views;
        #endregion
        #region constructor

        public InventoryItemDetailViewModel(ProjectDetailViewModel parent, IDatabase database) : base(database)
        {
            // Parent is set first because the handler below and the subscription after it both
            // read Parent.InventoryItemListControl.
            Parent = parent;
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(ActiveView))
                {
                    // The table view shows the items itself, so the separate list is hidden while
                    // it is active. LoadInventoryItem then passes the active view an empty
                    // selection.
                    Parent.InventoryItemListControl.IsVisible = !(ActiveView is TableViewModel);
                    if (_lastActiveView != ActiveView)
                    {
                        if (ActiveView != null)
                        {
                            ActiveView.OnPropertyChanged(nameof(InventoryItemViewBase.IsActive)); //aby bol subscribed
                        }

                        if (_lastActiveView != null)
                        {
                            await _lastActiveView.FinalizeWork();
                            _lastActiveView.OnPropertyChanged(nameof(InventoryItemViewBase.IsActive)); //aby bol finalized      
                        }

                        // On the first switch _lastActiveView is null, which is not a
                        // TableViewModel, so a reload happens. Leaving the table view skips the
                        // reload. The media preview is not reloaded here.
                        if (!(_lastActiveView is TableViewModel))
                        {
                            await LoadInventoryItem(false);
                        }
                    }

                    // Recorded even when the view did not change, so the next change compares
                    // against the current one.
                    _lastActiveView = ActiveView;
                }
            };

            Parent.InventoryItemListControl.PropertyChanged += InventoryItemListControl_PropertyChanged;

            BasicViewModel basic = new BasicViewModel(Database, this);
            LocalizationHelper.Localize(basic, "Standard", "Title");
            _allViews.Add(basic);

            TableViewModel table = new TableViewModel(Database, this);
            LocalizationHelper.Localize(table, "Table", "Title");
            _allViews.Add(table);

            MapViewModel map = new MapViewModel(Database, this);
            // The icon is a WPF control, so it is created on the UI thread. Basic and table get
            // localized text titles instead.
            Execute.OnUIThread(() => map.Title = new PackIconFontAwesome{ Kind = PackIconFontAwesomeKind.MapSolid });
            _allViews.Add(map);

            MultimediaViewModel multimedia = new MultimediaViewModel(Database, this);
            Execute.OnUIThread(() => multimedia.Title = new PackIconOcticons{ Kind = PackIconOcticonsKind.Image });
            _allViews.Add(multimedia);

            // Views starts with all four views in the order basic, table, map, multimedia.
            // RemoveView therefore picks basic unless it was removed or is the view being removed.
            Views = _allViews.ToObservableCollection();
        }
        #endregion
        #region public properties

        public ProjectDetailViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                OnPropertyChanged();
            }
        }

        public InventoryItemViewBase ActiveView
        {
            get => _activeView;
            set
            {
                if (Equals(_activeView, value))
                {
                    return;
                }

                _activeView = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<InventoryItemViewBase> Views
        {
            get => _views;
            set
            {
                if (Equals(Views, value))
                {
                    return;
                }

                _views = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region public methods

        public void Refresh()
        {
            Views.ForEach(x =>
                {
                    x.Refresh();
                }
            );
        }

        public async Task RefreshData()
        {
            await LoadInventoryItem();
        }

        public async Task RefreshDetachedMapData()
        {
            // GetView searches _allViews, so a map view removed from Views is still found here.
            // The reload runs only while that view is detached.
            InventoryItemViewBase mapVM = GetView(InventoryItemViewBase.InventoryItemViewType.Map);
            if (mapVM is MapViewModel map && mapVM.Detached)
            {
                await Task.Run(async () =>
                    await map.LoadInventoryItems(false));
            }
        }

        public async Task ShowView(InventoryItemViewBase.InventoryItemViewType type)
        {
            InventoryItemViewBase view = GetView(type);
            if (view != null)
            {
                await ShowView(view);
            }
        }

        /// <summary>
        /// Returns null when no view has the given type.
        /// </summary>
        public InventoryItemViewBase GetView(InventoryItemViewBase.InventoryItemViewType type)
        {
            return _allViews.FirstOrDefault(x => x.ViewType == type);
        }

        public void RemoveView(InventoryItemViewBase view)
        {
            if (Views.Contains(view))
            {
                // Before the active view is removed, the first other view in Views becomes active,
                // and that runs the ActiveView handler.
                if (ActiveView == view)
                {
                    ActiveView = Views.FirstOrDefault(x => x != view);
                }

                Views.Remove(view);
            }
        }

        public void AddView(InventoryItemViewBase view)
        {
            // Only views from the original set are accepted, and a view already shown is never
            // added twice.
            if (!Views.Contains(view) && _allViews.Contains(view))
            {
                Views.Add(view);
            }
        }
        #endregion
        #region private methods

        private async Task LoadInventoryItem(bool loadMultimedia=true)
        {
            // With no active view nothing is loaded, not even detached views or the media preview.
            if (ActiveView != null)
            {
                await _loadAggregator.Run(async () =>
                {
                    // The selection is read here, before any Task.Run, so every view gets the same
                    // snapshot. Entries in SelectedInventoryItems that are not InventoryItemDto
                    // become null in allSelected.
                    InventoryItemDto firstSelected = Parent.InventoryItemListControl.FirstSelectedInventoryItem;
                    List<InventoryItemDto> allSelected = Parent.InventoryItemListControl.SelectedInventoryItems.Select(x => x as InventoryItemDto).ToList();

                    int selectedIndex = Parent.InventoryItemListControl.SelectedIndex;
                    int itemsCount = Parent.InventoryItemListControl.InventoryItemsCount;
                    
                    if (Parent.InventoryItemListControl.IsVisible)
                    {
                        await Task.Run(async () =>
                            await ActiveView.LoadInventoryItem(firstSelected, allSelected, selectedIndex, itemsCount));
                    }
                    else
                    {
                        await Task.Run(async () =>
                            await ActiveView.LoadInventoryItem(null, null, 0, 0));
                    }

                    foreach (InventoryItemViewBase item in _allViews)
                    {
                        if (item.Detached)
                        {
                            // Detached views are started without awaiting. The load, and the media
                            // preview below, do not wait for them to finish.
                            _ = Task.Run(async () =>
                                await item.LoadInventoryItem(firstSelected, allSelected, selectedIndex, itemsCount));
                        }
                    }
                    
                    if (loadMultimedia)
                    {
                        // Called with loadMultimedia false when only the active view changed,
                        // because the selection, and so the preview, is the same.
                        await Parent.MultimediaPreviewControl.LoadData(firstSelected);
                    }
                });
            }
        }

        private async Task ShowView(InventoryItemViewBase view)
        {
            // The current view is finalized before the switch, whether the target is detached or
            // not.
            if (ActiveView != null)
            {
                await ActiveView.FinalizeWork();
            }

            if (view != null)
            {
                // A detached view lives in its own window, so it is only brought to the front.
                // ActiveView and the item list visibility stay as they are.
                if (view.Detached)
                {
                    view.BringDetachedToFront();
                }
                else
                {
                    ActiveView = view;
                }
            }
        }
        #endregion
        #region overriden members

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Only the views still in Views are disposed here. A view removed through
                // RemoveView is not in that collection.
                foreach (InventoryItemViewBase view in Views)
                {
                    view.Dispose();
                }

                // Unsubscribing before Parent is cleared stops selection changes from reaching
                // this disposed instance.
                Parent.InventoryItemListControl.PropertyChanged -= InventoryItemListControl_PropertyChanged;

                _lastActiveView = null;
                ActiveView = null;
                Views.Clear();
                _allViews.Clear();
                Parent = null;
            }
        }
        #endregion
        #region Event handlers

        private async void InventoryItemListControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the first selected item starts a full reload, media preview
            // included. Other list properties are ignored.
            if (e.PropertyName == nameof(Parent.InventoryItemListControl.FirstSelectedInventoryItem))
            {
                await LoadInventoryItem();
            }
        }
        #endregion
    }
}
