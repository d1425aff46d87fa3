/*
 * Shows the change history of one inventory item in a grid and exports it to a file. Init runs
 * Load on a background thread. Load queries the repository for history rows with the item's guid,
 * wraps each with the project DTO and replaces Items; Refresh repeats this. The view is kept
 * through Caliburn.Micro's view-aware interface, and Dispose uses it to dispose the grid together
 * with the view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem;
using Microsoft.Win32;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Converter;
using Syncfusion.XlsIO;

namespace iSiMAN5.ViewModels.InventoryItem
{
    internal class HistoryViewModel : DialogViewModelBase, Caliburn.Micro.IViewAware
    {
        private Guid _inventoryItemGuid;
        private ObservableCollection<InventoryItemHistoryDto> _items;
        private readonly ProjectDto _projectDto;

        public HistoryViewModel(Guid inventoryItemGuid, string inventoryItemNumber, IDatabase database, ProjectDto projectDto)
            : base(database)
        {
            InventoryItemGuid = inventoryItemGuid;
            _projectDto = projectDto;
            this.Localize("HistoryTitle", nameof(Title), inventoryItemNumber);
        }

        public Guid InventoryItemGuid
        {
            get { return _inventoryItemGuid; }
            private set
            {
                if (_inventoryItemGuid == value)
                    return;
                _inventoryItemGuid = value;
                OnPropertyChanged(nameof(InventoryItemGuid));
            }
        }

        public ObservableCollection<InventoryItemHistoryDto> Items
        {
            get { return _items; }
            set
            {
                if (Equals(Items, value))
                    return;
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        protected HistoryView _view;

        /// <summary>
        /// Only a HistoryView is kept; any other view leaves _view null and raises no ViewAttached,
        /// so GetView returns null and Dispose skips the grid.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _view = view as HistoryView;
            if (_view != null)
            {
                ViewAttached?.Invoke(this, new Caliburn.Micro.ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
            }
        }

        public event EventHandler<Caliburn.Micro.ViewAttachedEventArgs> ViewAttached;

        public object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Load, including its repository query and the Items assignment, runs on a worker thread,
        /// not the UI thread.
        /// </summary>
        public async Task Init()
        {
            await Task.Run(() =>
                {
                    Load();
                });
        }

        public async void Export(SfDataGrid grid)
        {
            try
            {
                // The filter offers xlsx, xls and csv in that order, and the default name matches
                // the first choice.
                var dialog = new SaveFileDialog
                {
                    Filter = $@"{LocalizationHelper.GetLocalized("ExcelFile")}|*.xlsx|{LocalizationHelper.GetLocalized("ExcelFile")}|*.xls|{LocalizationHelper.GetLocalized("CsvFile")}|*.csv",
                    FileName = "Export.xlsx"
                };

                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.ExportingData"));

                    // The export reads the grid's view on the calling thread and takes cell values
                    // rather than displayed text; only autofitting and saving run in the
                    // background.
                    try
                    {
                    using (ExcelEngine excelEngine = grid.ExportToExcel(grid.View, new ExcelExportingOptions { ExportMode = ExportMode.Value }))
                    {
                    await Task.Run(() =>
                        {
                            // Nothing is written if the export produced no workbook or sheet; the
                            // File.Exists check below then skips opening, unless a file of that
                            // name already existed.
                            if (excelEngine.Excel.Workbooks.Count > 0 && excelEngine.Excel.Workbooks[0].Worksheets.Count > 0)
                            {
                                IWorkbook workbook = excelEngine.Excel.Workbooks[0];
                                workbook.Worksheets[0].UsedRange.AutofitColumns();
                                workbook.Worksheets[0].UsedRange.AutofitRows();
                                // The extension test ignores case; CSV output uses a semicolon as
                                // the field separator, and the other choices go through the plain
                                // SaveAs call.
                                if (Path.GetExtension(dialog.FileName).ToLower() == ".csv")
                                {
                                    workbook.SaveAs(dialog.FileName, ";");
                                }
                                else
                                {
                                    workbook.SaveAs(dialog.FileName);
                                }
                            }
                        });
                    }
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));

                    if (File.Exists(dialog.FileName))
                    {
                        // Opens the saved file with the program the shell associates with its
                        // extension.
                        Process.Start(dialog.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }

        }

        public async void Refresh()
        {
            await Init();
        }

        private void Load()
        {
            Loading = true;
            ResetRepository();
            // Only history rows whose InventoryItemGuid equals this item's guid are loaded, and
            // each becomes a DTO that also receives the project.
            var list = Repository.FindAll<InventoryItemHistory>(x => x.InventoryItemGuid == InventoryItemGuid);
            Items = new ObservableCollection<InventoryItemHistoryDto>(list.Select(x => new InventoryItemHistoryDto(x, _projectDto)));

            Loading = false;
        }
        /// <summary>
        /// Base cleanup runs first; then, on explicit disposal, the attached view's grid is
        /// disposed as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (_view != null)
                {
                    _view.SfGrid.Dispose();
                }

            }
        }

    }
}
