/*
 * Collects a user's choices for importing projects from an older field-data database and hands
 * them to one IsiLiteImport instance, which does the actual work. OpenDatabase opens the source
 * through that instance and picks a default coordinate system from the source version. It also
 * copies the source's stem-measurement flag into the selection index and builds the project list
 * with clash-free target names. The user then edits the bound properties, whose attributes drive
 * validation. Import reads every choice, fetches lookup table, query and chart data for the chosen
 * modes and runs the import, so OpenDatabase must run before Import.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Enums;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Charts;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;
using Microsoft.Win32;
using Syncfusion.Windows.Tools.Controls;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    /// <summary>
    /// Remembered settings are read in the constructor, but only the auto-archive choice and
    /// felling codes are written back, and only after an import finishes.
    /// </summary>
    public class ImportIsiliteDatabaseViewModel : ViewModelBase, IDatabaseImportViewModel, IChild<ImportViewModel>
    {

        #region Fields

        /// <summary>
        /// Shared by OpenDatabase, LoadSourceProjects and Import: it keeps the opened source
        /// database, the stem-measurement flag and the import log between those calls, and Dispose
        /// releases it.
        /// </summary>
        private readonly IsiLiteImport _isiliteImport;
        private bool _importMultimediaFiles;
        private string _sourceMultimediaStoragePath;
        /// <summary>
        /// Null until LoadSourceProjects assigns it; CheckAll, UncheckAll and
        /// UpdateCheckedProjectsCount treat null as no projects.
        /// </summary>
        private List<ProjectImportDto> _projects;
        private int _checkedProjectsCount;
        /// <summary>
        /// Index 0 tells the import to use diameters and any other index circumferences, so the
        /// initial 1 means circumference until OpenDatabase copies the source's own setting.
        /// </summary>
        private int _diamCircSelectedIndex = 1;
        private List<CoordinateSystem> _coordinateSystems;
        private CoordinateSystem _coordinateSystem;
        private bool _coordinateSystemVisible;
        private int _lookuptablesSelectionIndex;
        private string _customLookuptablePath;
        private int _queriesSelectionIndex;
        private string _customQueriesPath;
        private int _chartsSelectionIndex;
        private string _customChartsPath;
        private bool _autoArchive;
        private string _fellingCodes;

        #endregion


        #region Constructors

        public ImportIsiliteDatabaseViewModel(IDatabase database, ImportViewModel parent) : base(database)
        {
            Parent = parent;
            // Restores the last custom file paths and archive choices so the form opens the way it
            // was left.
            CustomLookuptablePath = App.Program.Settings.LastCustomLookuptablePath;
            CustomQueriesPath = App.Program.Settings.LastCustomQueriesPath;
            CustomChartsPath = App.Program.Settings.LastCustomChartsPath;
            AutoArchive = App.Program.Settings.ImportAutoArchive;
            FellingCodes = App.Program.Settings.ImportFellingCodes;
            _isiliteImport = new IsiLiteImport(database);
            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            // Starts on EPSG code 25832. If the known list lacks that code, FirstOrDefault leaves
            // CoordinateSystem null, and the required rule on that property then reports it.
            CoordinateSystem = CoordinateSystems.FirstOrDefault(x => x.EpsgCode == 25832);
        } 

        #endregion


        #region Properties

        public bool ImportMultimediaFiles
        {
            get => _importMultimediaFiles;
            set
            {
                if (_importMultimediaFiles == value) return;
                _importMultimediaFiles = value;
                OnPropertyChanged();
            }
        }

        public string SourceMultimediaStoragePath
        {
            get => _sourceMultimediaStoragePath;
            set
            {
                if (string.Equals(_sourceMultimediaStoragePath, value)) return;
                _sourceMultimediaStoragePath = value;
                OnPropertyChanged();
            }
        }

        public List<ProjectImportDto> Projects
        {
            get => _projects;
            set
            {
                // List equality here compares references, so assigning a new list always notifies,
                // even when its contents are the same.
                if (Equals(Projects, value)) return;
                _projects = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept in step with the IsChecked flags by UpdateCheckedProjectsCount, so the minimum rule
        /// is checked against the live count of checked projects.
        /// </summary>
        [MinLocalized(1)]
        public int CheckedProjectsCount
        {
            get => _checkedProjectsCount;
            set
            {
                if (_checkedProjectsCount == value) return;
                _checkedProjectsCount = value;
                OnPropertyChanged();
            }
        }

        public int DiamCircSelectedIndex
        {
            get => _diamCircSelectedIndex;
            set
            {
                if (_diamCircSelectedIndex == value) return;
                _diamCircSelectedIndex = value;
                OnPropertyChanged();
            }
        }

        public List<CoordinateSystem> CoordinateSystems
        {
            get => _coordinateSystems;
            set
            {
                if (Equals(CoordinateSystems, value)) return;
                _coordinateSystems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// May become null when a lookup by EPSG code finds nothing; the attribute turns that into
        /// a validation error.
        /// </summary>
        [RequiredLocalized]
        public CoordinateSystem CoordinateSystem
        {
            get => _coordinateSystem;
            set
            {
                if (Equals(_coordinateSystem, value)) return;
                _coordinateSystem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true once a source database is open, since the default coordinate system is only
        /// meaningful after its version is known.
        /// </summary>
        public bool CoordinateSystemVisible
        {
            get => _coordinateSystemVisible;
            set
            {
                if (_coordinateSystemVisible == value) return;
                _coordinateSystemVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region Inject Data Properties

        public ImportViewModel Parent { get; }

        /// <summary>
        /// Shares ValidateLookuptables with CustomLookuptablePath, so switching away from the
        /// custom mode revalidates and clears a stale missing-path error on the path field.
        /// </summary>
        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateLookuptables")]
        public int LookuptablesSelectionIndex
        {
            get => _lookuptablesSelectionIndex;
            set
            {
                if (_lookuptablesSelectionIndex == value) return;
                _lookuptablesSelectionIndex = value;
                // LookuptablesMode has no setter of its own, so its change is announced here for
                // anything bound to the derived mode.
                OnPropertyChanged("LookuptablesMode");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps 1 to Custom and 2 to Empty. Index 0 and any other value, such as -1 when nothing is
        /// selected, fall back to Default, so index 2 passes Empty to GetLookuptablesData in
        /// Import.
        /// </summary>
        public DefaultDataFetchMode LookuptablesMode
        {
            get
            {
                switch (LookuptablesSelectionIndex)
                {
                    case 1: return DefaultDataFetchMode.Custom;
                    case 2: return DefaultDataFetchMode.Empty;
                    default: return DefaultDataFetchMode.Default;
                }
            }
        }

        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateLookuptables")]
        public string CustomLookuptablePath
        {
            get => _customLookuptablePath;
            set
            {
                if (string.Equals(_customLookuptablePath, value)) return;
                _customLookuptablePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shares ValidateQueries with CustomQueriesPath for the same reason as the lookup table
        /// pair.
        /// </summary>
        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateQueries")]
        public int QueriesSelectionIndex
        {
            get => _queriesSelectionIndex;
            set
            {
                if (_queriesSelectionIndex == value) return;
                _queriesSelectionIndex = value;
                OnPropertyChanged("QueriesMode");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same mapping as LookuptablesMode: 1 gives Custom, 2 gives Empty, anything else gives
        /// Default.
        /// </summary>
        public DefaultDataFetchMode QueriesMode
        {
            get
            {
                switch (QueriesSelectionIndex)
                {
                    case 1: return DefaultDataFetchMode.Custom;
                    case 2: return DefaultDataFetchMode.Empty;
                    default: return DefaultDataFetchMode.Default;
                }
            }
        }

        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateQueries")]
        public string CustomQueriesPath
        {
            get => _customQueriesPath;
            set
            {
                if (string.Equals(_customQueriesPath, value)) return;
                _customQueriesPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shares ValidateCharts with CustomChartsPath, so a change to either one revalidates the
        /// pair.
        /// </summary>
        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateCharts")]
        public int ChartsSelectionIndex
        {
            get => _chartsSelectionIndex;
            set
            {
                if (_chartsSelectionIndex == value) return;
                _chartsSelectionIndex = value;
                OnPropertyChanged("ChartsMode");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same mapping as the other modes: 1 gives Custom, 2 gives Empty, anything else gives
        /// Default.
        /// </summary>
        public DefaultDataFetchMode ChartsMode
        {
            get
            {
                switch (ChartsSelectionIndex)
                {
                    case 1: return DefaultDataFetchMode.Custom;
                    case 2: return DefaultDataFetchMode.Empty;
                    default: return DefaultDataFetchMode.Default;
                }
            }
        }

        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateCharts")]
        public string CustomChartsPath
        {
            get => _customChartsPath;
            set
            {
                if (string.Equals(_customChartsPath, value)) return;
                _customChartsPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shares ValidateFellingCodes with FellingCodes, so turning archiving off clears a
        /// missing-codes error.
        /// </summary>
        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateFellingCodes")]
        public bool AutoArchive
        {
            get => _autoArchive;
            set
            {
                if (_autoArchive == value) return;
                _autoArchive = value;
                OnPropertyChanged();
            }
        }

        [CustomValidation(typeof(ImportIsiliteDatabaseViewModel), "ValidateFellingCodes")]
        public string FellingCodes
        {
            get => _fellingCodes;
            set
            {
                if (string.Equals(_fellingCodes, value)) return;
                _fellingCodes = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// opens a folder selection dialog for the source multimedia storage
        /// </summary>
        public void BrowseSourceMultimediaStoragePath()
        {
            // The using block disposes the Windows Forms dialog after it closes.
            using (var fbd = new FolderBrowserDialog())
            {
                // The start folder is the previously chosen path, else the folder holding the
                // source database from the parent, else the dialog's own default.
                if (!string.IsNullOrEmpty(SourceMultimediaStoragePath)) fbd.SelectedPath = SourceMultimediaStoragePath;
                else if (!string.IsNullOrEmpty(Parent.SourceDatabase)) fbd.SelectedPath = System.IO.Path.GetDirectoryName(Parent.SourceDatabase);

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SourceMultimediaStoragePath = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// opens a filemodel selection dialog with .xml-filter
        /// </summary>
        public void BrowseLookuptables()
        {
            // This is the WPF-side OpenFileDialog through the alias. Its ShowDialog returns a
            // nullable bool, so comparing with true treats both cancel and null as no choice.
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = App.Localization.LocalizationHelper.GetLocalized("XmlFile") + "|*.xml" };
            if (fileDialog.ShowDialog() == true)
                CustomLookuptablePath = fileDialog.FileName;
        }

        /// <summary>
        /// opens a filemodel selection dialog with .xml-filter
        /// </summary>
        public void BrowseQueries()
        {
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = App.Localization.LocalizationHelper.GetLocalized("XmlFile") + "|*.xml" };
            if (fileDialog.ShowDialog() == true)
                CustomQueriesPath = fileDialog.FileName;
        }

        /// <summary>
        /// opens a filemodel selection dialog with .xml-filter
        /// </summary>
        public void BrowseCharts()
        {
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = App.Localization.LocalizationHelper.GetLocalized("XmlFile") + "|*.xml" };
            if (fileDialog.ShowDialog() == true)
                CustomChartsPath = fileDialog.FileName;
        }

        /// <summary>
        /// Checks all projects
        /// </summary>
        public void CheckAll()
        {
            // Each assignment raises IsChecked on the project, so the handler added in
            // LoadSourceProjects recounts once per project.
            Projects?.ForEach(x => x.IsChecked = true);
        }

        /// <summary>
        /// Unchecks all projects
        /// </summary>
        public void UncheckAll()
        {
            Projects?.ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Imports all checked projects into the current database
        /// </summary>
        public async Task<(string importLog, List<ProjectDto> importedProjects)> Import(IProgress<ProgressState> progress)
        {
            // Index 0 clears the circumference flag and any other index sets it, the reverse of
            // the mapping in OpenDatabase.
            _isiliteImport.StemCircumference = DiamCircSelectedIndex != 0;
            // Each helper receives both the mode and the path; the path only matters when the mode
            // is Custom.
            string lookuptables = LookuptableManagerViewModel.GetLookuptablesData(LookuptablesMode, CustomLookuptablePath);
            string queries = QueryManagerViewModel.GetQueriesData(QueriesMode, CustomQueriesPath);
            string charts = ChartManagerViewModel.GetChartsData(ChartsMode, CustomChartsPath);
            // FindAll passes a new list holding only the checked projects, so unchecked ones never
            // reach the import.
            var projects = await _isiliteImport.ImportProjects(Projects.FindAll(x => x.IsChecked), lookuptables, queries, charts, AutoArchive, FellingCodes, CoordinateSystem, ImportMultimediaFiles, SourceMultimediaStoragePath, progress);
            // Reached only after the awaited import completes without throwing, so a failed import
            // leaves the stored choices unchanged.
            App.Program.Settings.ImportAutoArchive = AutoArchive;
            App.Program.Settings.ImportFellingCodes = FellingCodes;
            // The log is read after the import has run, so it reflects this run.
            return (_isiliteImport.ImportLog, projects);
        }

        /// <summary>
        /// Loads all project models from source database
        /// </summary>
        public void OpenDatabase(string path)
        {
            // Version compares part by part, so 2.9 is below 2.11 (9 < 11) and gets EPSG code
            // 25832, while 2.11 and later get EPSG code 4326.
            var isiLiteVersion = _isiliteImport.OpenSourceDatabase(path);
            if (isiLiteVersion < new Version("2.11")) CoordinateSystem = CoordinateSystems.FirstOrDefault(x => x.EpsgCode == 25832);
            else CoordinateSystem = CoordinateSystems.FirstOrDefault(x => x.EpsgCode == 4326);
            // Overrides any choice the user made before opening, because the default now follows
            // the source version.
            CoordinateSystemVisible = true;
            // Copies the source's setting into the selection: circumference gives index 1 and
            // diameter gives index 0, matching how Import reads the index back.
            DiamCircSelectedIndex = _isiliteImport.StemCircumference ? 1 : 0;
            LoadSourceProjects();
        }

        private void LoadSourceProjects()
        {
            List<ProjectImportDto> sourceProjects;
            // The repository is used only to read existing projects and is disposed before the
            // list is published.
            using (var repository = Database.GetRepository())
            {
                sourceProjects = _isiliteImport.GetProjects();
                // ToList fetches the existing projects once, so the loop below searches memory
                // rather than the database for each source project.
                var existingProjects = repository.GetQueryable<Data.Models.Project>().Select(x => new { x.Name, x.Guid, x.RecordState }).ToList();
                var allNames = existingProjects.Select(x => x.Name).ToList();
                foreach (var sourceProject in sourceProjects)
                {
                    // Appends a rising number until the name is free. Example: with "Plot A" and
                    // "Plot A 1" already present, a source "Plot A" becomes "Plot A 2".
                    var name = sourceProject.OriginalName;
                    var k = 0;
                    while (allNames.Contains(name))
                    {
                        name = sourceProject.OriginalName + " " + ++k;
                    }
                    // Reserving the chosen name keeps two source projects with the same original
                    // name from getting the same target name.
                    allNames.Add(name);
                    sourceProject.ImportedName = name;

                    // A source project carrying a synchronization guid that matches an existing
                    // project's guid refers to a project already in this database.
                    if (sourceProject.SynchronizationGuid != null)
                    {
                        var synchronizingTarget = existingProjects.FirstOrDefault(x => x.Guid == sourceProject.SynchronizationGuid.Value);
                        if (synchronizingTarget != null)
                        {
                            // For such a match, synchronizing is turned off, overwriting is
                            // offered and mode index 1 is preselected, with the existing project's
                            // current name shown.
                            sourceProject.CanSynchronize = false;
                            sourceProject.CanOverwrite = true;
                            sourceProject.ModeSelectedIndex = 1;
                            sourceProject.SynchronizingTargetName = synchronizingTarget.Name;
                        }
                    }

                    // Set before the handler is attached, so loading does not recount for every
                    // project; one recount happens after the list is assigned.
                    sourceProject.IsChecked = true;
                    // The handler recounts the whole list on every IsChecked change, which keeps
                    // CheckedProjectsCount and its validation current.
                    sourceProject.PropertyChanged += (o, e) =>
                    {
                        if (e.PropertyName == "IsChecked") UpdateCheckedProjectsCount();
                    };
                }
            }

            // The list is published only after every project is fully prepared, so bindings never
            // see half-set names or modes.
            Projects = sourceProjects;
            UpdateCheckedProjectsCount();
        }

        private void UpdateCheckedProjectsCount()
        {
            // Counts by scanning the list, so the result stays right however many flags changed
            // since the last call.
            CheckedProjectsCount = Projects == null ? 0 : Projects.Where(x => x.IsChecked).Count();
        }

        /// <summary>
        /// The base class is disposed first, then the import object and the source database it
        /// holds.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _isiliteImport?.Dispose();
            }
        }

        #endregion


        #region Validating

        /// <summary>
        /// validates the custom lookuptable path
        /// </summary>
        public static ValidationResult ValidateLookuptables(object value, ValidationContext context)
        {
            // Returns success when the validated object is not this view model, because there is
            // nothing to check.
            var viewModel = context.ObjectInstance as ImportIsiliteDatabaseViewModel;
            if (viewModel != null)
            {
                if (viewModel.LookuptablesMode == DefaultDataFetchMode.Custom &&
                    string.IsNullOrEmpty(viewModel.CustomLookuptablePath))
                {
                    // The member list attaches the error to the path field, even when validation
                    // was triggered by a change to the selection index.
                    return new ValidationResult(
                        App.Localization.LocalizationHelper.GetLocalized("Messages.Required"),
                        new List<string> { "CustomLookuptablePath" });
                }
                // Clears an error left on the path field by an earlier check, since a change to
                // the index alone would not otherwise remove it.
                viewModel.RemoveErrors("CustomLookuptablePath");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// validates the custom queries path
        /// </summary>
        public static ValidationResult ValidateQueries(object value, ValidationContext context)
        {
            var viewModel = context.ObjectInstance as ImportIsiliteDatabaseViewModel;
            if (viewModel != null)
            {
                // A query path is only required while the custom mode is selected; in Default or
                // Empty mode an empty path passes.
                if (viewModel.QueriesMode == DefaultDataFetchMode.Custom &&
                    string.IsNullOrEmpty(viewModel.CustomQueriesPath))
                {
                    return new ValidationResult(
                        App.Localization.LocalizationHelper.GetLocalized("Messages.Required"),
                        new List<string> { "CustomQueriesPath" });
                }
                // Removes a stale error on the path field for the same reason as in
                // ValidateLookuptables.
                viewModel.RemoveErrors("CustomQueriesPath");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// validates the custom charts path
        /// </summary>
        public static ValidationResult ValidateCharts(object value, ValidationContext context)
        {
            var viewModel = context.ObjectInstance as ImportIsiliteDatabaseViewModel;
            if (viewModel != null)
            {
                // A chart path is only required while the custom mode is selected; other modes
                // accept an empty path.
                if (viewModel.ChartsMode == DefaultDataFetchMode.Custom &&
                    string.IsNullOrEmpty(viewModel.CustomChartsPath))
                {
                    return new ValidationResult(
                        App.Localization.LocalizationHelper.GetLocalized("Messages.Required"),
                        new List<string> { "CustomChartsPath" });
                }
                // Removes a stale error on the path field once the charts pair is valid again.
                viewModel.RemoveErrors("CustomChartsPath");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Requires felling codes only while auto-archiving is on. IsNullOrEmpty lets a string of
        /// only spaces pass.
        /// </summary>
        public static ValidationResult ValidateFellingCodes(object value, ValidationContext context)
        {
            var viewModel = context.ObjectInstance as ImportIsiliteDatabaseViewModel;
            if (viewModel != null)
            {
                if (viewModel.AutoArchive && string.IsNullOrEmpty(viewModel.FellingCodes))
                {
                    return new ValidationResult(
                        App.Localization.LocalizationHelper.GetLocalized("Messages.Required"),
                        new List<string> { "FellingCodes" });
                }
                // Clears the codes error when archiving is switched off or codes are entered,
                // whichever property triggered the check.
                viewModel.RemoveErrors("FellingCodes");
            }
            return ValidationResult.Success;
        }

        #endregion

    }
}
