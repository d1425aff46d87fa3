/*
 * Builds the export dialog's tabs from one or more projects and keeps the dialog's validity tied
 * to whichever tab is active. With one project it offers five tabs, which receive the filter,
 * filtered data, levels, selection and table view model. With several projects it offers only two
 * tabs, which receive the project list and no filter. Changes on the active tab, and every switch
 * of ActiveTab, copy that tab's CanExport into IsValid. Export hands the work to the active tab
 * and closes the dialog only when the tab reports success; exceptions are logged and shown in an
 * error dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Global.Dialogs;
using Export = iSiMAN5.App.ExportImport;
using iSiMAN5.App.Model.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    public class ExportViewModel : DialogViewModelBase
    {

        ObservableCollection<IExportTab> _tabs;
        IExportTab _activeTab;

        /// <summary>
        /// Both internal constructors end up here. The number of projects decides which tab set is
        /// built.
        /// </summary>
        private ExportViewModel(IDatabase database, List<ProjectDto> projects, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData, TableViewModel tableViewModel) : base(database)
        {
            LocalizationHelper.Localize(this, "Export", nameof(Title));

            // An empty list throws before any tab exists, so a dialog always has at least two
            // tabs.
            if (projects.Count == 0)
            {
                throw new ArgumentException("Empty projects list");
            }

            if (projects.Count == 1)
            {
                var project = projects.First();

                Tabs = new ObservableCollection<IExportTab>
                {
                    new ExportIsiman5ViewModel(this, Database, projects, filter, filteredData)
                    ,
                    new ExportIsidroidViewModel(this, Database, projects, filter, filteredData)
                ,
                    new ExportIsiliteDatabaseViewModel(this, Database, project, filter, filteredData)
                ,
                    new ExcelExportViewModel(this, Database, project, levels, selectedData, filter, filteredData, tableViewModel)
                ,
                    new GisExportViewModel(this, Database, project, levels, selectedData, filter, filteredData)
                };
            }
            else
            {
                // Null is passed for the filter and filtered data here, so these two tabs never
                // receive them in the multi-project case.
                Tabs = new ObservableCollection<IExportTab>
                {
                    new ExportIsiman5ViewModel(this, Database, projects, null, null)
                ,
                    new ExportIsidroidViewModel(this, Database, projects, null, null)
                };
            }

            foreach (var tab in Tabs)
            {
                // The empty property name subscribes to every property of the tab through WPF's
                // weak event manager. Tab_PropertyChanged then ignores tabs that are not active.
                PropertyChangedEventManager.AddHandler(tab, Tab_PropertyChanged, string.Empty);
            }

            // Init is awaited before Revalidate, so CanExport is read only after the newly
            // selected tab has initialized.
            this.PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(ActiveTab))
                {
                    await ActiveTab.Init();

                    Revalidate();
                }
            };
        }

        /// <summary>
        /// Wraps the single project in a list, which selects the five-tab set.
        /// </summary>
        internal ExportViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData, TableViewModel tableViewModel) : this(database, new List<ProjectDto> { project }, levels, selectedData, filter, filteredData, tableViewModel)
        {
        }

        /// <summary>
        /// Passes null for levels, selection, filter and table, so only the project list reaches
        /// the tabs.
        /// </summary>
        internal ExportViewModel(IDatabase database, List<ProjectDto> projects) : this(database, projects, null, null, null, null, null)
        {
        }

        public ObservableCollection<IExportTab> Tabs
        {
            get => _tabs;
            private set
            {
                if (object.Equals(this.Tabs, value))
                    return;

                _tabs = value;
                OnPropertyChanged(nameof(Tabs));
            }
        }

        public IExportTab ActiveTab
        {
            get => _activeTab;
            set
            {
                if (object.Equals(_activeTab, value))
                    return;

                _activeTab = value;
                OnPropertyChanged(nameof(ActiveTab));
            }
        }

        /// <summary>
        /// Does nothing when no tab is active or the tab cannot export. A false result from the tab
        /// keeps the dialog open.
        /// </summary>
        public async void Export()
        {
            if (ActiveTab != null && ActiveTab.CanExport)
            {
                try
                {
                    if (await ActiveTab.Export())
                        Controller.CloseDialog(null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads IsValid, which Revalidate sets from the active tab.
        /// </summary>
        public bool CanExport { get => IsValid; }

        private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes on inactive tabs are ignored. Their state is picked up later by the
            // ActiveTab handler when the user switches to them.
            if (ActiveTab == sender)
                Revalidate();
        }

        /// <summary>
        /// CanExport is computed and has no setter, so its change notice has to be raised here by
        /// hand.
        /// </summary>
        private void Revalidate()
        {
            this.IsValid = ActiveTab.CanExport;
            OnPropertyChanged(nameof(CanExport));
        }
    }
}
