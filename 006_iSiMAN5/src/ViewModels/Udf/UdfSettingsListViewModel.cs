/*
 * Keeps an editable, name-sorted list of custom field definitions of one settings type and runs
 * the add, edit, option-editing and delete dialogs against it. The constructor wraps the given
 * list in an observable collection and a default collection view sorted by Name, then selects the
 * view's first item. Every dialog is shown through DialogHost, which starts as this view model.
 * Only an Ok or Yes result changes the list or the selected item's options. The selection drives
 * CanEdit, CanOptions and CanDelete, so the selection setter raises change notifications for them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Udf
{
    internal class UdfSettingsListViewModel<TDto, TModel> : ViewModelBase
        where TDto : UdfSettingsDto<TModel>
        where TModel : UdfSettings
    {
        private ObservableCollection<TDto> _udfSettings;

        private ICollectionView _udfSettingsCv;

        private TDto _selectedUdfSettings;

        private ViewModelBase _dialogHost;


        public UdfSettingsListViewModel(IList<TDto> udfSettings, IDatabase database) : base(database)
        {
            // Dialogs open on this view model unless DialogHost is later set to another host.
            DialogHost = this;

            UdfSettings = udfSettings.ToObservableCollection();
            // GetDefaultView returns the view shared by every binding to this same collection, so
            // the sort added next applies wherever UdfSettings is bound through its default view.
            UdfSettingsCV = CollectionViewSource.GetDefaultView(UdfSettings);
            UdfSettingsCV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            // The view is already sorted, so the first selected item is the alphabetically first
            // name, not the first item of the input list. With an empty list CurrentItem is null
            // and nothing is selected.
            UdfSettingsCV.MoveCurrentToFirst();
            SelectedUdfSettings = UdfSettingsCV.CurrentItem as TDto;
        }

        /// <summary>
        /// Udfs settings
        /// </summary>
        public ObservableCollection<TDto> UdfSettings
        {
            get => _udfSettings;
            private set
            {
                if (Equals(_udfSettings, value)) return;
                _udfSettings = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView UdfSettingsCV
        {
            get => _udfSettingsCv;
            private set
            {
                if (Equals(_udfSettingsCv, value)) return;
                _udfSettingsCv = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected udf settings
        /// </summary>
        public TDto SelectedUdfSettings
        {
            get => _selectedUdfSettings;
            set
            {
                if (Equals(_selectedUdfSettings, value)) return;
                _selectedUdfSettings = value;

                // The Can properties depend only on the selection, so they are raised again here
                // for bound commands to refresh their enabled state.
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanOptions));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged();
            }
        }

        public ViewModelBase DialogHost
        {
            get => _dialogHost;
            set
            {
                if (Equals(_dialogHost, value)) return;
                _dialogHost = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Add new property
        /// </summary>
        public async void New()
        {
            if (CanNew)
            {
                // The edit view model is built without an item. Only on Ok is its resulting
                // UdfSettings added and selected, and on cancel nothing is added.
                var vm = new UdfSettingsEditViewModel<TDto, TModel>(Database);
                var result = await DialogHost.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // Adding to the observable collection places the item in the sorted view at
                    // the position of its name.
                    UdfSettings.Add(vm.UdfSettings);
                    SelectedUdfSettings = vm.UdfSettings;
                }
            }
        }

        public bool CanNew => true;

        /// <summary>
        /// Edit property
        /// </summary>
        public async Task Edit()
        {
            if (CanEdit)
            {
                // The selected item itself is handed to the dialog, and the result is not checked,
                // so the list is not changed here after the dialog closes.
                var vm = new UdfSettingsEditViewModel<TDto, TModel>(Database, SelectedUdfSettings);
                await DialogHost.ShowDialog(vm);
            }
        }

        public bool CanEdit => SelectedUdfSettings != null;

        /// <summary>
        /// UdfOptions editor
        /// </summary>
        public async Task Options()
        {
            if (CanOptions)
            {
                // The option editor gets the collection returned by ToObservableCollection, and
                // its UdfOptions is copied back into the selected item only on Ok, so a cancel
                // leaves the item's options list in place.
                var vm = new UdfOptionListViewModel(SelectedUdfSettings.UdfOptionsList.ToObservableCollection())
                {
                    Title = LocalizationHelper.GetLocalized("UdfOptionsTitle", SelectedUdfSettings.Name)
                };
                var result = await DialogHost.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    SelectedUdfSettings.UdfOptionsList.Clear();
                    foreach (var option in vm.UdfOptions)
                        SelectedUdfSettings.UdfOptionsList.Add(option);
                }
            }
        }

        public bool CanOptions => SelectedUdfSettings != null;

        /// <summary>
        /// Delete property.
        /// </summary>
        public async void Delete()
        {
            if (CanDelete)
            {
                // The confirmation text is the localized UdfPlusName entry filled with the
                // selected name, and only a Yes answer removes the item.
                var result =
                    await DialogHost.ShowDeleteDialog(LocalizationHelper.GetLocalized("UdfPlusName",
                        SelectedUdfSettings.Name));
                if (result.Type == DialogResultType.Yes)
                {
                    // No repository call follows, so this only changes the in-memory list.
                    UdfSettings.Remove(SelectedUdfSettings);
                }
            }
        }

        public bool CanDelete => SelectedUdfSettings != null;

        /// <summary>
        /// A double-click behaves like Edit, including its check that an item is selected.
        /// </summary>
        public async void DoubleClickItem()
        {
            await Edit();
        }
    }
}
