/*
 * Collects the print scope and report options in a dialog, then builds a DataSet for the chosen
 * standard report and opens it in a preview or in the designer. Each constructor fills Options
 * with only the scopes its inputs support, preselects one, and lists the standard reports for its
 * mode. Print and Design both run DoPrint, which fetches data on a background task, renames
 * columns, adds LevelsSetup, UDF and Images tables, sets report parameters and registers the data.
 * After that it closes the progress dialog, shows the preview or designer window and deletes the
 * temporary image folder. Whether _workOrder is null records which constructor ran, and DoPrint
 * uses it to choose the data source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FastReport;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.ExportImport;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using Microsoft.Win32;
using CalroNia.Wpf.Tools;
using System.Data.Entity;
using System.IO;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.ViewModels.Global.Reports;

namespace iSiMAN5.ViewModels.Global
{
    internal class PrintViewModel : DialogViewModelBase
    {
        private readonly ProjectDto _project;
        /// <summary>
        /// Set only by the project constructor; stays null in work order mode.
        /// </summary>
        private readonly List<Guid> _levels;
        /// <summary>
        /// The Selected scope is offered only when this dictionary has at least one entry.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _selectedData;
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;
        /// <summary>
        /// Null in project mode, so DoPrint calls GetExportData; when set, DoPrint calls
        /// GetWorkOrderReportData instead.
        /// </summary>
        private readonly WorkOrderDto _workOrder;
        private readonly List<Guid> _selectedWorkGuids;

        private List<ListBoxTextItem<ExportOptions>> _options;
        private ListBoxTextItem<ExportOptions> _selectedOption;
        private List<StandardReport> _reports;
        private StandardReport _selectedReport;
        /// <summary>
        /// Off by default, and DoPrint honours it only while PrintImagesAllowed is true.
        /// </summary>
        private bool _printImages;
        private bool _technologyLongDescription = true;
        private bool _printCircumference = true;

        /// <summary>
        /// Constructor for project data reports
        /// </summary>
        public PrintViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("Print", true);

            _project = project;
            _levels = levels;
            _selectedData = selectedData;
            _filter = filter;
            _filteredData = filteredData;

            // The Project scope is always added first, so Options is never empty and the default
            // selection below can never be null.
            Options = new List<ListBoxTextItem<ExportOptions>>
            {
                new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Project,
                    Text = LocalizationHelper.GetLocalized("PrintProject", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.Project", true)
                }
            };

            // The Levels scope appears only when at least one level Guid was passed.
            if (_levels != null && _levels.Count > 0)
            {
                Options.Add(new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Levels,
                    Text = LocalizationHelper.GetLocalized("PrintLevels", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.Levels", true)
                });
            }

            if (_selectedData != null && _selectedData.Count > 0)
            {
                Options.Add(new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Selected,
                    Text = LocalizationHelper.GetLocalized("PrintSelected", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.Selected", true)
                });
            }

            // The Filtered scope is offered when either an active filter or a non-empty filtered
            // data set is passed, and it then becomes the default scope.
            if ((_filter != null && _filter.IsFilterSet) || (_filteredData != null && _filteredData.Count > 0))
            {
                var option = new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Filtered,
                    Text = LocalizationHelper.GetLocalized("PrintFiltered", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.Filtered", true)
                };
                Options.Add(option);
                SelectedOption = option;
            }
            else
            {
                // Otherwise the second option is preselected. For example, with levels passed,
                // Options is [Project, Levels, …] and Levels is chosen. With only Project present,
                // Count is 1 and Project is chosen.
                SelectedOption = Options.Count > 1 ? Options[1] : Options.FirstOrDefault();
            }

            //adding standard reports:
            Reports = new List<StandardReport>
            {
                StandardReport.CreateStandardReport(_project, StandardReport.Types.Trees),
                StandardReport.CreateStandardReport(_project, StandardReport.Types.Tender),
                StandardReport.CreateStandardReport(_project, StandardReport.Types.WorkOrder)
            };
            // The tree inventory report is the default in project mode.
            SelectedReport = Reports.First();
        }

        /// <summary>
        /// Constructor for work order reports
        /// </summary>
        public PrintViewModel(IDatabase database, ProjectDto project, WorkOrderDto workOrder, List<Guid> selectedWorkGuids) : base(database)
        {
            LocalizationHelper.Localize(this, "Print", "Title");

            _project = project;
            _workOrder = workOrder;
            _selectedWorkGuids = selectedWorkGuids;

            // Work order mode always offers "All", stored as ExportOptions.Project, so the scope
            // enum is shared with project mode.
            Options = new List<ListBoxTextItem<ExportOptions>>
            {
                new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Project,
                    Text = LocalizationHelper.GetLocalized("All", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.WorkOrder", true)
                }
            };

            // "Selected" is offered only when at least one work Guid was passed.
            if (_selectedWorkGuids != null && _selectedWorkGuids.Count > 0)
            {
                Options.Add(new ListBoxTextItem<ExportOptions>
                {
                    Value = ExportOptions.Selected,
                    Text = LocalizationHelper.GetLocalized("Selected", true),
                    ToolTip = LocalizationHelper.GetLocalized("PrintToolTip.Selected", true)
                });
            }

            // Work order mode always starts with the "All" scope.
            SelectedOption = Options.First();

            //adding standard reports:
            Reports = new List<StandardReport>
            {
                StandardReport.CreateStandardReport(_project, StandardReport.Types.Tender),
                StandardReport.CreateStandardReport(_project, StandardReport.Types.WorkOrder)
            };
            SelectedReport = Reports.First();
        }

        #region Properties...

        public List<ListBoxTextItem<ExportOptions>> Options
        {
            get => _options;
            set
            {
                // Equals compares list references, so assigning the same list instance raises no
                // change notification.
                if (Equals(Options, value)) return;
                _options = value;
                OnPropertyChanged();
            }
        }

        public ListBoxTextItem<ExportOptions> SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (Equals(SelectedOption, value)) return;
                _selectedOption = value;
                // CanPrint and CanDesign are computed from the selection, so bound command states
                // are refreshed whenever it changes.
                OnPropertyChanged(nameof(CanPrint));
                OnPropertyChanged(nameof(CanDesign));
                OnPropertyChanged();
            }
        }

        public List<StandardReport> Reports
        {
            get => _reports;
            set
            {
                if (Equals(Reports, value)) return;
                _reports = value;
                OnPropertyChanged();
            }
        }

        public StandardReport SelectedReport
        {
            get => _selectedReport;
            set
            {
                if (Equals(_selectedReport, value)) return;
                _selectedReport = value;
                // PrintImagesAllowed depends on the report type, so the photo option's
                // availability is refreshed together with the command states.
                OnPropertyChanged(nameof(PrintImagesAllowed));
                OnPropertyChanged(nameof(CanPrint));
                OnPropertyChanged(nameof(CanDesign));
                OnPropertyChanged();
            }
        }

        public bool TechnologyLongDescription
        {
            get => _technologyLongDescription;
            set
            {
                if (_technologyLongDescription == value) return;
                _technologyLongDescription = value;
                OnPropertyChanged();
            }
        }

        public bool PrintCircumference
        {
            get => _printCircumference;
            set
            {
                if (_printCircumference == value) return;
                _printCircumference = value;
                OnPropertyChanged();
            }
        }

        public bool PrintImages
        {
            get => _printImages;
            set
            {
                if (_printImages == value) return;
                _printImages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the Trees report can include photos. For other reports PrintImages keeps its value
        /// but DoPrint ignores it.
        /// </summary>
        public bool PrintImagesAllowed => SelectedReport != null && SelectedReport.Type == StandardReport.Types.Trees;

        #endregion

        #region Commands...

        /// <summary>
        /// This method is async void, so no caller can observe its exceptions. Every failure is
        /// therefore caught here, logged and shown in an error dialog.
        /// </summary>
        public async void Print()
        {
            if (!CanPrint) return;
            try
            {
                await DoPrint();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Both constructors set an option and a report, so this is false only if a binding later
        /// clears one of them.
        /// </summary>
        public bool CanPrint => SelectedOption != null && SelectedReport != null;


        /// <summary>
        /// Runs the same data preparation as Print but opens the designer instead of the preview.
        /// </summary>
        public async void Design()
        {
            if (!CanDesign) return;
            try
            {
                await DoPrint(true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanDesign => SelectedOption != null && SelectedReport != null;


        public async void RestoreDefault()
        {
            try
            {
                // With no selected report this does nothing.
                SelectedReport?.RestoreDefault();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public async void ImportTemplate()
        {
            try
            {
                if (SelectedReport != null)
                {
                    // The file dialog filter uses the "label|pattern" format, limiting the choice
                    // to .frx files.
                    var dialog = new OpenFileDialog { Filter = LocalizationHelper.GetLocalized("ReportTemplateFile", true) + @"|*.frx" };

                    // ShowDialog returns a nullable bool, so both cancel (false) and no result
                    // (null) skip the import.
                    if (dialog.ShowDialog() == true)
                    {
                        SelectedReport.Import(dialog.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public async void ExportTemplate()
        {
            try
            {
                if (SelectedReport != null)
                {
                    var dialog = new SaveFileDialog
                    {
                        Filter = LocalizationHelper.GetLocalized("ReportTemplateFile", true) + @"|*.frx",
                        FileName = SelectedReport.GetReportFileName()
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        SelectedReport.Export(dialog.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Builds the data for SelectedReport within the chosen scope, registers it with the report
        /// and shows it. The design flag selects the designer, which can save template changes,
        /// instead of the read-only preview.
        /// </summary>
        private async Task DoPrint(bool design = false)
        {
            // The progress dialog stays open during the background work and is closed before the
            // preview or designer window opens.
            ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.PreparingReportData", true));

            Report report = null;

            // Exported photos are written to this folder. Their paths are stored in the Images
            // table, so the folder must outlive the preview and is deleted only after that window
            // closes.
            string imagesDir = Io.CreateTempFolder(Program.TempDir);

            // The data gathering runs on a worker thread; the report is assigned inside the task
            // and used after it completes.
            try
            {
            await Task.Run(async () =>
            {
                DataSet dataSet;


                if (_workOrder == null)
                {
                    // Project mode applies the scope together with levels, selection, filter,
                    // filtered data and the report's fixed filter. The report's column list is
                    // passed twice.
                    dataSet = await DataExport.GetExportData(Database, SelectedOption.Value, _project, _levels, _selectedData, _filter, _filteredData, SelectedReport.Columns.Cast<IDataItem>().ToList(), SelectedReport.Columns.Cast<IDataItem>().ToList(), false, SelectedReport.FixedFilter);
                }
                else
                {
                    // Work order mode passes the work order and the selected work Guids instead of
                    // levels and filters.
                    dataSet = await DataExport.GetWorkOrderReportData(Database, SelectedOption.Value, _project, _workOrder, _selectedWorkGuids, SelectedReport.Columns.Cast<IDataItem>().ToList());
                }

                //Translating columns:
                foreach (DataTable table in dataSet.Tables)
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        // Removes the table-name prefix from column names. For example,
                        // "InventoryItem_Name" in table InventoryItem becomes "Name", unless a
                        // column named "Name" already exists, which would be a duplicate name.
                        if (column.ColumnName.StartsWith(table.TableName + "_"))
                        {
                            string columnName = column.ColumnName.Replace(table.TableName + "_", "");
                            if (!table.Columns.Contains(columnName))
                            {
                                column.ColumnName = columnName;
                            }
                        }

                        // Runs after the prefix step on the same column, so
                        // "InventoryItem_SpeciesGuid" holding text becomes "SpeciesGuid" and then
                        // "Species". Columns that really hold Guids keep their suffix.
                        if (column.DataType != typeof(Guid) && column.ColumnName.EndsWith("Guid"))
                        {
                            string columnName = column.ColumnName.Replace("Guid", "");
                            if (!table.Columns.Contains(columnName))
                            {
                                column.ColumnName = columnName;
                            }
                        }
                    }
                }

                //Adding levels setup:
                if (SelectedReport.Columns.Any(x => x.DatabaseTable == TableColumn.Tables.Level))
                {
                    var levelsSetupTable = new DataTable("LevelsSetup");
                    levelsSetupTable.Columns.Add("Name", typeof(string));
                    levelsSetupTable.Columns.Add("Depth", typeof(int));

                    foreach (var set in SelectedReport.Columns.Where(x => x.DatabaseTable == TableColumn.Tables.Level).Select(x => x.LevelSettings).Distinct().OrderBy(x => x.Depth))
                    {
                        DataRow row = levelsSetupTable.NewRow();
                        row["Name"] = set.Name;
                        row["Depth"] = set.Depth;
                        levelsSetupTable.Rows.Add(row);
                    }

                    dataSet.Tables.Add(levelsSetupTable);
                }



                //Adding UDFs...
                List<TableColumn> udfs = SelectedReport.Columns.Where(x => x.DatabaseTable == TableColumn.Tables.Udf).ToList();

                // The UDF table is always added, even when empty, so the report always finds it.
                var udfTable = new DataTable("UDF");
                udfTable.Columns.Add("InventoryItemGuid", typeof(Guid));
                udfTable.Columns.Add("Name", typeof(string));
                udfTable.Columns.Add("Value", typeof(string));
                dataSet.Tables.Add(udfTable);

                // Pivots the UDF columns of InventoryItem into rows, one per item and non-empty
                // value. For example, with two UDF columns where item A has one value filled and
                // item B has both, three rows are added. This assumes the data set contains an
                // InventoryItem table.
                if (udfs.Count > 0)
                {
                    foreach (DataRow row in dataSet.Tables["InventoryItem"].Rows)
                    {
                        foreach (TableColumn column in udfs)
                        {
                            // DBNull converts to an empty string, so null UDF values are skipped
                            // like empty ones.
                            string value = row[column.Id].ToString();
                            if (!string.IsNullOrEmpty(value))
                            {
                                DataRow udfRow = udfTable.NewRow();
                                udfRow["InventoryItemGuid"] = row["Guid"];
                                udfRow["Name"] = column.ProjectUdfSettings.Name;
                                udfRow["Value"] = value;
                                udfTable.Rows.Add(udfRow);
                            }
                        }
                    }

                    // The UDF columns are dropped only after the loop above has copied their
                    // values; removing them earlier would lose the data.
                    foreach (TableColumn column in udfs)
                    {
                        dataSet.Tables["InventoryItem"].Columns.Remove(column.Id);
                    }
                }

                //Adding images...
                var imagesTable = new DataTable("Images");
                imagesTable.Columns.Add("InventoryItemGuid", typeof(Guid));
                imagesTable.Columns.Add("Name", typeof(string));
                imagesTable.Columns.Add("Comments", typeof(string));
                imagesTable.Columns.Add("Path", typeof(string));
                dataSet.Tables.Add(imagesTable);


                // Photos are loaded only for the Trees report with the photo option checked.
                if (PrintImagesAllowed && PrintImages)
                {
                    using (var repo = Database.GetRepository())
                    {
                        foreach (DataRow row in dataSet.Tables["InventoryItem"].Rows)
                        {
                            Guid invItemGuid = row.Field<Guid>("Guid");

                            // Runs one query per inventory item. Only image attachments are
                            // loaded, and their Data is included for the export below.
                            foreach (var photo in await repo.GetQueryable<Data.Models.InventoryItemAttachment>().Where(x => x.DataType == Data.Models.Attachment.AttachmentDataTypes.Image && x.InventoryItemGuid == invItemGuid).Include(x => x.Data).ToListAsync())
                            {
                                var tempFile = Io.GetTempFileName(imagesDir, photo.Extension);

                                // Writes the photo to a new temporary file in imagesDir. A row is
                                // added only if that file exists, so a photo whose export leaves
                                // no file is left out of the report.
                                Database.Multimedia.ExportData(tempFile, photo, _project.ModelObject);

                                if (File.Exists(tempFile))
                                {
                                    DataRow imageRow = imagesTable.NewRow();
                                    imageRow["InventoryItemGuid"] = invItemGuid;
                                    imageRow["Name"] = photo.Name + "." + photo.Extension;
                                    imageRow["Comments"] = photo.Comments;
                                    imageRow["Path"] = tempFile;
                                    imagesTable.Rows.Add(imageRow);
                                }
                            }
                        }
                    }
                }


                // The report instance belongs to SelectedReport. Its parameters are set on every
                // run so it reflects the current checkbox values.
                report = SelectedReport.Report;

                report.SetParameterValue("TechnologyLongDescription", TechnologyLongDescription);
                report.SetParameterValue("PrintCircumferenceInsteadDiameter", PrintCircumference);

                // Registers the finished data set with the report, including the LevelsSetup, UDF
                // and Images tables added above.
                report.RegisterData(dataSet);
            });
            }
            catch
            {
                pd.CloseDialog();
                if (Directory.Exists(imagesDir))
                {
                    Io.DeleteDir(imagesDir);
                }
                throw;
            }

            // Closed only after the background task has finished and report is assigned.
            pd.CloseDialog();


            if (design)
            {
                //Designer...
                using (var dvm = new DesignerViewModel(report))
                {
                    await dvm.ShowDialogWindow();
                    // The template is saved only if the designer reports a change, so a plain look
                    // leaves the stored template untouched.
                    if (dvm.Modified)
                    {
                        SelectedReport.Save();
                    }
                }
            }
            else
            {
                //Preview...
                using (var pvm = new PreviewViewModel(report))
                {
                    await pvm.ShowDialogWindow();
                }
            }

            // Runs after the modal window has closed, because until then the report may still read
            // the image files listed in the Images table.
            if (Directory.Exists(imagesDir))
            {
                Io.DeleteDir(imagesDir);
            }
        }

        /// <summary>
        /// The view model owns the report list and disposes every report in it. Both constructors
        /// fill Reports, so it is never null here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                foreach (var report in Reports)
                {
                    report.Dispose();
                }
            }
        }

        #endregion
    }
}
