/*
 * Copies a legacy survey database file to a temporary location, repairs the copy, checks its
 * version and exposes its projects for selection, then creates or overwrites projects in the
 * target database from them. OpenSourceDatabase must run first, because GetProjects and
 * ImportProjects read through the source connection it opens. Each project import first writes
 * settings, labels, custom fields, lookup tables, queries and charts, then imports the data
 * itself. Progress from both phases is scaled into a single overall percentage. Warnings and
 * failures from all projects are collected into one shared text log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Data.SqlServerCe;
using CalroNia.Wpf.Data;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using log4net;
using System.Reflection;
using iSiMAN5.App.Controls.Map;
using CalroNia.Wpf.Extensions;
using iSiMAN5.ViewModels.Project.Detail;
using CalroNia.Wpf.Tools;
using System.Data;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.ViewModels.Global.Charts;
using System.Data.Entity;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {        
        #region Private Members

        /// <summary>
        /// Receives full exception details; the user-facing summary of a failure goes to the import
        /// log instead.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Destination of every import; a fresh repository is taken from it for each unit of work.
        /// </summary>
        private readonly IDatabase _targetDatabase;
        private readonly List<int> _allowedRatingValues = new List<int> { 0, 2, 3, 4, 5 };
        private string _sourceDatabasePath;
        private string _tempDatabasePath;
        /// <summary>
        /// Connection to the repaired temporary copy, never to the user's file; replaced on every
        /// OpenSourceDatabase call.
        /// </summary>
        private DAL _sourceDatabase;
        /// <summary>
        /// Stays null until the first entry is written, so a run with no warnings or errors leaves
        /// ImportLog null.
        /// </summary>
        private StringBuilder _importLogBuilder;

        #endregion

        public string ImportLog => _importLogBuilder?.ToString();

        /// <summary>
        /// Set from the source file's settings when it is opened, overwriting any value assigned
        /// earlier.
        /// </summary>
        public bool StemCircumference { get; set; } = true;

        public IsiLiteImport(IDatabase targetDatabase)
        {            
            _targetDatabase = targetDatabase;
        }

        /// <summary>
        /// Returns the source version so the caller can show it; throws ISiManException if the file
        /// cannot be opened or its version is below the supported minimum.
        /// </summary>
        public Version OpenSourceDatabase(string sourceDatabasePath)
        {           
            // Releases any previously opened source so a second call does not leak its connection.
            if (_sourceDatabase != null)
            {
                _sourceDatabase.Dispose();
                _sourceDatabase = null;
            }

            _sourceDatabasePath = sourceDatabasePath;
            try
            {
                // The copy is opened rather than the original, so repair and queries never modify
                // the user's file.
                CreateTempDatabase(_sourceDatabasePath);
                _sourceDatabase = new DAL($"Data Source={_tempDatabasePath}");
            }
            catch (Exception ex)
            {
                // Wraps any copy, repair or connection failure in a localized message while
                // keeping the original as inner exception.
                throw new ISiManException($"{LocalizationHelper.GetLocalized("Messages.SourceDatabaseOpenError", true)}{Environment.NewLine}{ex.Message}", ex);
            }

            // A missing version value yields 0.0, so such a file is compared against the minimum
            // as version 0.0.
            var sourceVersion = GetSourceDatabaseVersion();
            if (sourceVersion < Program.Constants.MIN_SUPPORTED_ISILITE_DB_VERSION)
            {
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.ISiLiteDbVersionNotSupported", true));
            }
            // Runs only after the version check passes, so an unsupported file leaves
            // StemCircumference unchanged.
            InitStemCircumference();

            return sourceVersion;
        }

        /// <summary>
        /// Returns an empty list when no source is open; rows come sorted by MESTO.
        /// </summary>
        public List<ProjectImportDto> GetProjects()
        {
            var result = new List<ProjectImportDto>();

            if (_sourceDatabase != null)
            {
                var table = _sourceDatabase.Query("SELECT * FROM T_MESTO ORDER BY MESTO");
                foreach (DataRow row in table.Rows)
                {
                    string smazat = row.Field<string>("SMAZAT");
                    Guid? guid = null;

                    // Some source files have no GUID column, so SynchronizationGuid stays null for
                    // their projects.
                    if (table.Columns.Contains("GUID"))
                    {
                        guid = row.Field<string>("GUID").ToGuid();
                    }

                    // IsDeleted is case-insensitive because of ToUpper: both "x" and "X" in SMAZAT
                    // mark the project deleted, any other or empty value does not.
                    result.Add(new ProjectImportDto
                    {
                        MestoId = row.Field<int>("MESTO_ID"),
                        OriginalName = row.Field<string>("MESTO"),
                        IsDeleted = !string.IsNullOrEmpty(smazat) && smazat.ToUpper() == "X",
                        Comments = row.Field<string>("POZNAMKA"),
                        County = row.Field<string>("KRAJ"),
                        CreatedDate = row.Field<DateTime?>("DATUM_ZPRACOVANI"),
                        Description = row.Field<string>("PROJEKT"),
                        Elevation = row.Field<short?>("NADMORSKA_VYSKA"),
                        BrinonorId = row.Field<int?>("EXTERNAL_ID"),    
                        SynchronizationGuid = guid
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Imports each project independently; a project that throws is logged and skipped, and
        /// only the successfully imported projects are returned.
        /// </summary>
        public async Task<List<ProjectDto>> ImportProjects(List<ProjectImportDto> projects, string lookuptableData, string queriesData, string chartsData, bool autoArchive, string fellingCodes, CoordinateSystem coordinateSystem, bool importAttachments, string sourceAttachmentsPath, IProgress<ProgressState> progress)
        {
            // Clears the log of any previous run, so ImportLog reflects only this call.
            _importLogBuilder = null;
            var importedProjects = new List<ProjectDto>();
            foreach (var projectToImport in projects)
            {
                ProjectDto importedProject = null;

                try
                {
                    importedProject = await ImportProject(projectToImport, lookuptableData, queriesData, chartsData, new Progress<int>(x =>
                    {
                        // The settings phase fills the first 20 percent of this project's share;
                        // an inner value of 50 becomes 10.
                        ReportImportProjectProgress(progress, projects, projectToImport, (20 * x) / 100m, LocalizationHelper.GetLocalized("Messages.ImportingProjectSettings", true));

                    }));

                    await ImportData(projectToImport, importedProject, coordinateSystem, importAttachments, sourceAttachmentsPath, new Progress<int>(x =>
                    {
                        // The data phase fills the remaining 80 percent; an inner value of 50
                        // becomes 20 + 40 = 60.
                        ReportImportProjectProgress(progress, projects, projectToImport, 20 + (80 * x) / 100m, LocalizationHelper.GetLocalized("Messages.ImportingData", true));

                    }));

                    // automatic archive of specific felling codes
                    if (autoArchive)
                    {
                        // Splits the comma list into trimmed codes, dropping empty entries: "A,
                        // B,,C" gives A, B and C.
                        var codes = fellingCodes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                        using var repo = _targetDatabase.GetRepository();

                        (await repo.FindAllAsync<Technology>(x => codes.Contains(x.Code), null)).ForEach(x => x.AutoArchive = true);
                        await repo.SaveAsync();
                        await _targetDatabase.Queries.InventoryItemAutoArchive(importedProject.Guid);
                    }

                    importedProjects.Add(importedProject);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    // Marked fatal, so the entry gets the error prefix; the loop then continues
                    // with the next project.
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportFatalError", ex.GetAllMessages(" ")), projectToImport, true);
                }
            }

            return importedProjects;
        }

        #region Private Methods

        /// <summary>
        /// Reads VERZE from PDS_INTERNI; a non-version string there makes the Version constructor
        /// throw.
        /// </summary>
        private Version GetSourceDatabaseVersion()
        {
            if (_sourceDatabase != null)
            {
                object version = _sourceDatabase.QueryScalar("SELECT VERZE FROM PDS_INTERNI");
                if (version != null)
                {
                    return new Version(version.ToString());
                }
            }
            return new Version();
        }

        /// <summary>
        /// Circumference stays on when there is no source or no setting row; only a present value
        /// other than "1" turns it off.
        /// </summary>
        private void InitStemCircumference()
        {
            bool circumference = true;
            if (_sourceDatabase != null)
            {
                object versionObj = _sourceDatabase.QueryScalar("SELECT VALUE FROM S_GENERAL WHERE ID='circumference'");
                if (versionObj != null && versionObj.ToString() != "1")
                {
                    circumference = false;
                }
            }
            StemCircumference = circumference;
        }

        /// <summary>
        /// Entries are separated by a blank line and formatted as "type - project name: message",
        /// with fatal entries prefixed by an asterisk.
        /// </summary>
        private void AddToImportLog(string message, ProjectImportDto projectToImport, bool fatal = false)
        {
            if (_importLogBuilder == null)
            {
                _importLogBuilder = new StringBuilder();
            }
            else
            {
                _importLogBuilder.AppendLine();
                _importLogBuilder.AppendLine();
            }

            string typeStr = fatal ? $"* {LocalizationHelper.GetLocalized("Messages.Error", true)}" : LocalizationHelper.GetLocalized("Messages.Warning", true);
            _importLogBuilder.AppendFormat("{0} - {1}: {2}", typeStr, projectToImport.ImportedName, message);
        }

        /// <summary>
        /// Removes the previous temporary copy before making a new one, so repeated opens leave
        /// only one copy behind.
        /// </summary>
        private void CreateTempDatabase(string sourceDatabasePath)
        {
            DeleteTempDatabase();

            string file = Io.CreateTempFile(Program.TempDir, ".sdf");
            // Overwrites the freshly created temporary file with the source contents.
            File.Copy(sourceDatabasePath, file, true);

            using (SqlCeEngine engine = new SqlCeEngine($"Data Source={file}"))
            {
                // Recovers corrupted rows in the copy so that a partly damaged file can still be
                // read.
                engine.Repair(null, RepairOption.RecoverCorruptedRows);
            }

            // Recorded only after the repair succeeds.
            _tempDatabasePath = file;
        }

        private void DeleteTempDatabase()
        {
            // Deletion failures are ignored, so a locked or missing file never stops opening a new
            // source.
            try
            {
                if (!string.IsNullOrEmpty(_tempDatabasePath) && File.Exists(_tempDatabasePath))
                {
                    File.Delete(_tempDatabasePath);
                }
            }
            catch (Exception)
            {
            }           
        }

        /// <summary>
        /// Maps a per-project value from 0 to 100 onto the whole run, with each project taking an
        /// equal slice. Example with 4 projects: the second project at 50 gives a slice of 25 and a
        /// total of 25 + 12.5 = 37.5.
        /// </summary>
        private void ReportImportProjectProgress(IProgress<ProgressState> progress, List<ProjectImportDto> projects, ProjectImportDto project, decimal progressValue, string stage = null)
        {
            int projectsCount = projects.Count;
            // Finds the project by reference and converts to a 1-based position for both the slice
            // offset and the "n of m" text.
            int projectIndex = projects.FindIndex(x => x == project) + 1;

            decimal projectProgress = 100m / projectsCount;
            decimal totalProgress = ((projectIndex - 1) * projectProgress) + (projectProgress * (progressValue / 100));

            // A copied project is shown under its imported name, otherwise under the name of the
            // target it synchronizes.
            string messageBase = LocalizationHelper.GetLocalized("Messages.ImportingProject", project.Copy ? project.ImportedName : project.SynchronizingTargetName, projectIndex.ToString(), projectsCount.ToString());
            string message = string.IsNullOrEmpty(stage) ? messageBase : $"{messageBase}{Environment.NewLine}{stage}";
            progress.Report(new ProgressState(message, totalProgress));
        }

        /// <summary>
        /// Creates a new project or updates the existing one matched by SynchronizationGuid, and
        /// reports its own 0 to 100 progress, which the caller scales into the first 20 percent.
        /// </summary>
        private async Task<ProjectDto> ImportProject(ProjectImportDto projectToImport, string lookuptableData, string queriesData, string chartsData, IProgress<int> progress)
        {
            progress.Report(0);
            using var repo = _targetDatabase.GetRepository();
            // Turns off the record-state filter so records already marked deleted are still found
            // and updated.
            repo.Context.RecordStateFilterEnabled = false;

            // A deleted source project is stored as Deleted, and its settings and custom fields as
            // ParentRemoved, so restoring the project brings them back.
            RecordStates projectState = projectToImport.IsDeleted ? RecordStates.Deleted : RecordStates.Active;
            RecordStates childState = projectToImport.IsDeleted ? RecordStates.ParentRemoved : RecordStates.Active;

            Project projectModel;

            if (projectToImport.Overwrite)
            {
                repo.Context.RecordStateFilterEnabled = false;

                // Loads settings, levels, custom fields and the linked lookup tables together,
                // because the overwrite path and ProjectDto.CreateFull read them afterwards.
                projectModel = await repo.GetQueryable<Project>().Where(x => x.Guid == projectToImport.SynchronizationGuid)
                    .Include(x => x.ProjectSettings.LevelSettings)
                    .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.Levels))
                    .Include(x => x.ProjectSettings.UdfSettings)
                    .Include(x => x.ProjectSettings.UdfSettings.Select(y => y.UdfOptions))
                    .Include(x => x.SurfaceSealing)
                    .Include(x => x.Contractor)
                    .Include(x => x.Codominants)
                    .Include(x => x.AgeClass)
                    .Include(x => x.Longevity)
                    .Include(x => x.TreeSite)
                    .Include(x => x.Priority)
                    .Include(x => x.TotalResult)
                    .Include(x => x.Pathogen)
                    .Include(x => x.Deadwood)
                    .FirstOrDefaultAsync();

                if (projectModel == null)
                {
                    // Overwrite is only possible when a project with the synchronization GUID
                    // already exists in the target.
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.ProjectNotFound", true));
                }

                // Overwrite uses OriginalName, whereas a new project takes ImportedName.
                projectModel.Name = projectToImport.OriginalName;
                projectModel.CreatedDate = projectToImport.CreatedDate ?? DateTime.Now;
                projectModel.Description = projectToImport.Description;
                projectModel.Elevation = projectToImport.Elevation;
                projectModel.Comments = projectToImport.Comments;
                projectModel.County = projectToImport.County;
                projectModel.RecordState = projectState;
                projectModel.BrinonorId = projectToImport.BrinonorId;
                projectModel.ProjectSettings.RecordState = childState;
            }
            else
            {
                // Change detection is turned off for the new graph, which is added as a whole by
                // Insert further down.
                repo.Context.AutoDetectChangesEnabled = false;

                projectModel = new Project
                {
                    Name = projectToImport.ImportedName,
                    CreatedDate = projectToImport.CreatedDate ?? DateTime.Now,
                    Description = projectToImport.Description,
                    Elevation = projectToImport.Elevation,
                    Comments = projectToImport.Comments,
                    County = projectToImport.County,
                    RecordState = projectState,
                    BrinonorId = projectToImport.BrinonorId,
                    ProjectSettings = new ProjectSettings
                    {
                        RecordState = childState,
                        ProjectMapSettings = new ProjectMapSettings { },
                    },
                };

                // A new project always starts with three default levels at depths 1, 2 and 3.
                projectModel.ProjectSettings.LevelSettings.Add(new LevelSettings { Name = LocalizationHelper.GetLocalized("DefaultLevel1Name", true), Depth = 1, RecordState = childState });
                projectModel.ProjectSettings.LevelSettings.Add(new LevelSettings { Name = LocalizationHelper.GetLocalized("DefaultLevel2Name", true), Depth = 2, RecordState = childState });
                projectModel.ProjectSettings.LevelSettings.Add(new LevelSettings { Name = LocalizationHelper.GetLocalized("DefaultLevel3Name", true), Depth = 3, RecordState = childState });
            }

            // labels
            var labels = _sourceDatabase.Query("SELECT * FROM S_LABELS");
            // Label keys sit one below the button number: key "1" fills button 2 up to key "4" for
            // button 5, and the current label is passed as the third argument.
            projectModel.ProjectSettings.EvaluateButton2Label = GetLabel("1", labels, projectModel.ProjectSettings.EvaluateButton2Label);
            projectModel.ProjectSettings.EvaluateButton3Label = GetLabel("2", labels, projectModel.ProjectSettings.EvaluateButton3Label);
            projectModel.ProjectSettings.EvaluateButton4Label = GetLabel("3", labels, projectModel.ProjectSettings.EvaluateButton4Label);
            projectModel.ProjectSettings.EvaluateButton5Label = GetLabel("4", labels, projectModel.ProjectSettings.EvaluateButton5Label);

            // udfs
            DataTable lookuptables = _sourceDatabase.Query("SELECT DISTINCT NUMBER, TEXT, EXTERNAL_ID FROM C_UDF_T WHERE NUMBER IS NOT NULL AND TEXT IS NOT NULL");
            // Indexes 1 to 6 map to text codes t1 to t6 and 7 to 12 to numeric codes n1 to n6; for
            // example, i = 8 gives n2.
            for (int i = 1; i <= 12; i++)
            {
                string code = i <= 6 ? $"t{i}" : $"n{i - 6}";
                // Reusing the setting that already has this code keeps an overwrite from adding
                // duplicate custom fields.
                var udfSettingsModel = projectModel.ProjectSettings.UdfSettings.FirstOrDefault(x => x.Code == code);
                if (udfSettingsModel == null)
                {
                   udfSettingsModel = new ProjectUdfSettings();
                   projectModel.ProjectSettings.UdfSettings.Add(udfSettingsModel);
                }

                udfSettingsModel.Name = GetLabel(code, labels, i <= 6 ? LocalizationHelper.GetLocalized("UdfText", i.ToString()) : LocalizationHelper.GetLocalized("UdfNumeric", (i - 6).ToString()));
                udfSettingsModel.Code = code;
                udfSettingsModel.Mode = UdfSettings.UdfSettingsModes.OptionOrEnterCustom;
                udfSettingsModel.ForTree = true;
                udfSettingsModel.ForTreeGroup = true;
                udfSettingsModel.RecordState = childState;

                // predefined values
                if (i <= 6)
                {
                    // Only the text fields get predefined options from C_UDF_T; numeric fields get
                    // none.
                    ImportUdfOptions(udfSettingsModel, i, lookuptables);
                }
            }

            // mandatory fields
            var sourceSettings = _sourceDatabase.Query($"SELECT * FROM S_PROJECTS WHERE MESTO_ID = {projectToImport.MestoId}");
            ImportMandatoryFields(projectModel.ProjectSettings, sourceSettings);

            // A new project is inserted and saved here, before BrinonorService rows are matched
            // against its Guid.
            if (!projectToImport.Overwrite)
            {
                repo.Insert(projectModel);
                await repo.SaveAsync();
            }

            // brinonor data
            DataTable isiParam = _sourceDatabase.Query("SELECT * FROM ISI_PARAM");
            var brinonorServices = await repo.FindAllAsync<BrinonorService>(x => x.ProjectGuid == projectModel.Guid);
            foreach (DataRow row in isiParam.Rows)
            {
                // Matches each ISI_PARAM row to an existing service by parameter name, updating it
                // or inserting a new one, so repeated imports do not duplicate parameters.
                var brinonorServiceModel = brinonorServices.FirstOrDefault(x => x.Parameter == row.Field<string>("PARAMETER"));
                if (brinonorServiceModel != null)
                {
                    brinonorServiceModel.Value = row.Field<string>("VALUE");
                    repo.Update(brinonorServiceModel);
                }
                else
                {
                    repo.Insert(new BrinonorService { ProjectGuid = projectModel.Guid, Parameter = row.Field<string>("PARAMETER"), Value = row.Field<string>("VALUE") });
                }
            }

            progress.Report(10);

            // ProjectDto
            var importedProject = projectToImport.Overwrite ? ProjectDto.CreateFull(projectModel) : ProjectDto.Create(projectModel);

            // Lookuptables
            if (!projectToImport.Overwrite && lookuptableData != null)
            {
                // Restricts the import to these lookup tables; any others in the data are not
                // imported.
                var enabledLookuptables = new List<string>
                {
                    nameof(SurfaceSealing),
                    nameof(Contractor),
                    nameof(Codominants),
                    nameof(AgeClass),
                    nameof(Longevity),
                    nameof(TreeSite),
                    nameof(Priority),
                    nameof(TotalResult),
                    nameof(Pathogen),
                    nameof(Deadwood),
                    nameof(PlantSpecies),
                    nameof(Technology),
                    nameof(Compaction),
                };

                LookuptableManagerViewModel.ImportLookuptables(lookuptableData, importedProject.GetAllLookuptables(), repo, enabledLookuptables);
            }

            progress.Report(20);

            // Queries
            if (!projectToImport.Overwrite && queriesData != null)
            {
                QueryManagerViewModel.ImportQueries(queriesData, repo, importedProject.Guid, false);
            }

            // Charts
            if (!projectToImport.Overwrite && chartsData != null)
            {
                ChartManagerViewModel.ImportCharts(chartsData, repo, importedProject.Guid, false);
            }

            progress.Report(30);

            // The lookup-table step fills the range from 30 to 100 percent; an inner value of 50
            // gives 30 + floor(35) = 65.
            ImportLookuptables(repo, projectModel, new Progress<int>(x =>
            {
                progress.Report(30 + (int)Math.Floor((70 * x) / 100m));
            }));

            // save
            await repo.SaveAsync();
            progress.Report(100);

            return importedProject;
        }   

        #endregion
    }
}
