/*
 * Backs the dialog that lists per-species entries. Items holds the ordered list, and SelectedItems
 * holds the current selection. Each action reads the selection and then changes Items in place or
 * replaces it. New and Edit open a SpeciesSettingsEditViewModel as a child dialog, while Delete,
 * MoveUp and MoveDown work on the selected entries. Export and Import move the whole list to and
 * from an XML file on a worker thread. The Can* properties all derive from SelectedItems, so they
 * are re-announced whenever that collection or its contents change, and Save only closes the
 * dialog with an Ok result.
 */
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.Global.EcoMonitor
{
    class EcoMonitorSpeciesSettingsViewModel : ViewModels.Base.DialogViewModelBase
    {
        #region Constructors

        public EcoMonitorSpeciesSettingsViewModel(List<EcoMonitorSpeciesSettings> items)
        {
            Title = LocalizationHelper.GetLocalized("EcoMonitorSpeciesSettings", true);

            // The handler is attached before SelectedItems is first assigned, so the initial
            // collection is hooked too. Every collection assigned later gets its own
            // CollectionChanged hook. This keeps the Can* properties in step when items are added
            // to or removed from the selection, not only when the collection is replaced.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedItems) && SelectedItems != null)
                {
                    SelectedItems.CollectionChanged += (a, b) =>
                    {
                        OnPropertyChanged(nameof(CanMoveUp));
                        OnPropertyChanged(nameof(CanMoveDown));
                        OnPropertyChanged(nameof(CanEdit));
                        OnPropertyChanged(nameof(CanDelete));
                    };
                }
            };

            Items = items.ToObservableCollection();            
            SelectedItems = new ObservableCollection<object>();
        }

        #endregion Constructors

        #region Properties

        private ObservableCollection<EcoMonitorSpeciesSettings> items;
        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<EcoMonitorSpeciesSettings> Items
        {
            get { return items; }
            set
            {
                if (Equals(Items, value)) return;
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        private ObservableCollection<object> selectedItems;
        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ObservableCollection<object> SelectedItems
        {
            get { return selectedItems; }
            set
            {
                if (Equals(SelectedItems, value)) return;
                selectedItems = value;
                // Replacing the collection can change every Can* result at once, so all four are
                // raised here along with SelectedItems itself.
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanMoveUp));
                OnPropertyChanged(nameof(CanMoveDown));
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        #endregion Properties

        #region Action declarations

        public async void New()
        {
            try
            {
                SpeciesSettingsEditViewModel editViewModel = new SpeciesSettingsEditViewModel();

                if ((await ShowDialog(editViewModel)).Type == DialogResultType.Ok)
                {
                    // An entry with the same Species, compared by exact string equality, is
                    // replaced rather than duplicated, and the new entry goes to the end: adding B
                    // to [A, B, C] gives [A, C, B]. The matches are copied with ToList so that
                    // Items can be changed inside the loop.
                    foreach (EcoMonitorSpeciesSettings item in Items.Where(x => x.Species == editViewModel.Settings.Species).ToList())
                    {
                        Items.Remove(item);
                    }

                    Items.Add(editViewModel.Settings);
                    // The new entry becomes the only selection, and the CollectionChanged hook
                    // then refreshes the Can* properties.
                    SelectedItems.Clear();
                    SelectedItems.Add(editViewModel.Settings);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        public async Task Edit()
        {
            if (CanEdit)
            {
                try
                {
                    // The selected object itself is handed over, and the edit dialog writes into
                    // it only on Ok. No list update is needed here and the dialog result can be
                    // ignored, while cancelling leaves the entry as it was.
                    SpeciesSettingsEditViewModel editViewModel = new SpeciesSettingsEditViewModel(SelectedItems.First() as EcoMonitorSpeciesSettings);
                    await ShowDialog(editViewModel);
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    await ShowErrorDialog(exception.Message);
                }
            }
        }
        public bool CanEdit
        {
            // Editing needs exactly one selected entry, while deleting and moving accept any
            // non-empty selection.
            get { return SelectedItems.Count == 1; }
        }

        public async void ItemDoubleClick()
        {
            await Edit();
        }

        public async void Delete()
        {
            if (CanDelete)
            {
                try
                {
                    // The selection is copied to a list before the confirmation, so the loop below
                    // removes exactly the entries named in the question, whatever happens to
                    // SelectedItems as Items changes.
                    List<EcoMonitorSpeciesSettings> items = SelectedItems.Cast<EcoMonitorSpeciesSettings>().ToList();
                    string text;

                    // One entry is named in the confirmation text, and two or more are given as a
                    // count.
                    if (items.Count == 1)
                    {
                        text = LocalizationHelper.GetLocalized("SpeciesSettingsPlusName", items.First().Species);
                    }
                    else
                    {
                        text = LocalizationHelper.GetLocalized("SpeciesSettingsPlusCount", items.Count.ToString());
                    }

                    if ((await ShowDeleteDialog(text)).Type == DialogResultType.Yes)
                    {
                        foreach (EcoMonitorSpeciesSettings item in items)
                        {
                            Items.Remove(item);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    await ShowErrorDialog(exception.Message);
                }
            }
        }
        public bool CanDelete
        {
            get { return SelectedItems.Count > 0; }
        }

        public async void MoveUp()
        {
            if (CanMoveUp)
            {
                await DoMove(true);
            }
        }
        public bool CanMoveUp
        {
            // Any selection enables moving. DoMove decides for each entry whether it can actually
            // move, for instance leaving an entry that is already at the top.
            get { return SelectedItems.Count > 0; }
        }

        public async void MoveDown()
        {
            if (CanMoveDown)
            {
                await DoMove(false);
            }
        }
        public bool CanMoveDown
        {
            get { return SelectedItems.Count > 0; }
        }

        public async void Export()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    Filter = LocalizationHelper.GetLocalized("XmlFile", true) + "|*.xml",
                    FileName = "Export.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData", true));
                    try
                    {

                    // Serialization and writing run on a worker thread while the progress dialog
                    // is shown. StreamWriter opens the chosen path for overwriting, not appending.
                    await Task.Run(() =>
                    {
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(dialog.FileName))
                        {
                            writer.Write(Serialization.ExtendedXMLSerialize(Items.ToList()));
                        }
                    });

                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        public async void Import()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog() { Filter = LocalizationHelper.GetLocalized("XmlFile", true) + "|*.xml" };

                if (dialog.ShowDialog() == true)
                {
                    ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData", true));
                    try
                    {

                    await Task.Run(() =>
                    {
                        string text = null;

                        using (System.IO.StreamReader reader = new System.IO.StreamReader(dialog.FileName))
                        {
                            text = reader.ReadToEnd();
                        }

                        // An empty file or a null deserialization result leaves Items unchanged,
                        // yet the success message below is still shown. Otherwise the whole list
                        // is replaced, not merged with the current entries.
                        if (!string.IsNullOrEmpty(text))
                        {
                            List<EcoMonitorSpeciesSettings> res = Serialization.ExtendedXMLDeserialize<List<EcoMonitorSpeciesSettings>>(text);

                            if (res != null)
                            {
                                Items = res.ToObservableCollection();
                            }
                        }
                    });

                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull", true));
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        public async void Save()
        {
            try
            {
                Controller.CloseDialog(new DialogResult() { Type = DialogResultType.Ok });
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
            finally
            {
                // Loading is reset whether or not closing succeeded.
                Loading = false;
            }
        }
        #endregion Action declarations

        #region Methods

        /// <summary>
        /// Shifts each selected entry one place while keeping the selected entries in their
        /// relative order, and never pushes one past another or past the list's edge. Entries are
        /// sorted by current position, and for a move down the order is reversed so that the entry
        /// nearest the bottom moves first.
        /// </summary>
        private async Task DoMove(bool up)
        {
            try
            {
                List<EcoMonitorSpeciesSettings> items = SelectedItems.Cast<EcoMonitorSpeciesSettings>().OrderBy(x => Items.IndexOf(x)).ToList();

                if (!up)
                {
                    items.Reverse();
                }

                foreach (EcoMonitorSpeciesSettings item in items)
                {
                    int index = Items.IndexOf(item);
                    // iIndex counts the selected entries processed before this one, so index >
                    // iIndex means an unselected entry lies above it, and the mirrored test below
                    // checks for one below it. For example, moving up in [A, B, C, D] with B and D
                    // selected: B has index 1 and iIndex 0, giving [B, A, C, D]. D then has index
                    // 3 and iIndex 1, giving [B, A, D, C]. With A and B selected, both fail the
                    // test and stay where they are.
                    int iIndex = items.IndexOf(item);

                    if (up && index > 0 && index > iIndex)
                    {
                        Items.Move(index, index - 1);
                    }
                    else if (!up && index < Items.Count - 1 && index < Items.Count - iIndex - 1)
                    {
                        Items.Move(index, index + 1);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        #endregion Methods

    }
}
