/*
 * Backs one export tab: it builds a checkbox tree of levels per project, keeps CheckedLevels in
 * step with the ticks, validates the target file, levels and attachments folder, and runs the
 * export off the UI thread. Init must run first; it validates and then loads the level trees once.
 * Each IsChecked change restarts a short one-shot timer, and the timer rebuilds CheckedLevels,
 * which is marked to revalidate Levels. IsValid changes are relayed as CanExport. Export passes
 * the filter only when asked, and a non-empty export log ends as a warning rather than a success.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace iSiMAN5.ViewModels.Global.ExportImport
{

    public class ExportIsiman5ViewModel : ViewModelBase, IExportTab, IChild<ExportViewModel>
    {
        private readonly List<ProjectDto> _projects;

        private readonly App.Model.Filter _filter;

        private readonly Dictionary<string, List<Guid>> _filteredData;

        /// <summary>
        /// One-shot 200 ms timer restarted on every IsChecked change, so a burst of ticks gives a
        /// single rebuild 200 ms after the last one; Elapsed runs on a thread-pool thread, not the
        /// UI thread.
        /// </summary>
        private readonly Timer _levelDtoCheckTimer = new Timer(200) { AutoReset = false };

        /// <summary>
        /// Set only after LoadLevels completes, so later Init calls return without reloading the
        /// trees.
        /// </summary>
        private bool _inited;

        private string _title;

        private ExportViewModel _parent;

        private string _targetDatabase;

        private ObservableCollection<LevelDto> _levels = new ObservableCollection<LevelDto>();

        private ObservableCollection<LevelDto> _checkedLevels = new ObservableCollection<LevelDto>();

        private bool _applyFilter;

        private bool _exportMultimediaFiles;

        private string _attachmentsPath;

        /// <summary>
        /// Defaults to 1, which Export maps to filesystem storage; 0 means storing multimedia in
        /// the database.
        /// </summary>
        private int _multimediaStorageTypeSelectedIndex = 1;

        /// <summary>
        /// The project list, filter and filtered data are kept as the given references. CanExport
        /// is computed from IsValid and raises nothing itself, so the handler below re-raises it
        /// whenever IsValid changes.
        /// </summary>
        internal ExportIsiman5ViewModel(ExportViewModel parent, IDatabase database, List<ProjectDto> projects, App.Model.Filter filter, Dictionary<string, List<Guid>> filteredData) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("iSiMan5Export");
            Parent = parent;
            _projects = projects;
            _filter = filter;
            _filteredData = filteredData;

            _levelDtoCheckTimer.Elapsed += (o, e) => UpdateCheckedLevelsList();
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanExport));
                }
            };
        }

        #region Properties

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ExportViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        [RequiredLocalized]
        public string TargetDatabase
        {
            get => _targetDatabase;
            set
            {
                if (string.Equals(_targetDatabase, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetDatabase = value;
                OnPropertyChanged(nameof(TargetDatabase));
            }
        }

        [CustomValidation(typeof(ExportIsiman5ViewModel), nameof(ValidateLevels))]
        public ObservableCollection<LevelDto> Levels
        {
            get => _levels;
            set
            {
                if (Equals(Levels, value))
                {
                    return;
                }

                _levels = value;
                OnPropertyChanged(nameof(Levels));
            }
        }

        [ValidateAlso(nameof(Levels))]
        public ObservableCollection<LevelDto> CheckedLevels
        {
            get => _checkedLevels;
            set
            {
                if (Equals(CheckedLevels, value))
                {
                    return;
                }

                _checkedLevels = value;
                OnPropertyChanged(nameof(CheckedLevels));
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the filter object reports a set
        /// filter, or when filteredData holds at least one key; a null filter with one filteredData
        /// entry still counts.
        /// </summary>
        public bool IsFilterSet => _filter != null && _filter.IsFilterSet || _filteredData != null && _filteredData.Count > 0;

        public bool ApplyFilter
        {
            get { return _applyFilter; }
            set
            {
                if (_applyFilter == value)
                    return;

                _applyFilter = value;
                OnPropertyChanged(nameof(ApplyFilter));
            }
        }


        /// <summary>
        /// Switching multimedia export on or off changes whether AttachmentsPath is required, hence
        /// the extra revalidation.
        /// </summary>
        [ValidateAlso(nameof(AttachmentsPath))]
        public bool ExportMultimediaFiles
        {
            get { return _exportMultimediaFiles; }
            set
            {
                if (_exportMultimediaFiles == value)
                    return;

                _exportMultimediaFiles = value;
                OnPropertyChanged(nameof(ExportMultimediaFiles));
            }
        }

        [CustomValidation(typeof(ExportIsiman5ViewModel), nameof(ValidateAttachmentsPath))]
        public string AttachmentsPath
        {
            get { return _attachmentsPath; }
            set
            {
                if (string.Equals(_attachmentsPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _attachmentsPath = value;
                OnPropertyChanged(nameof(AttachmentsPath));
            }
        }

        /// <summary>
        /// The index decides between database (0) and folder storage, and only folder storage needs
        /// AttachmentsPath.
        /// </summary>
        [ValidateAlso(nameof(AttachmentsPath))]
        public int MultimediaStorageTypeSelectedIndex
        {
            get { return _multimediaStorageTypeSelectedIndex; }
            set
            {
                if (_multimediaStorageTypeSelectedIndex == value)
                    return;

                _multimediaStorageTypeSelectedIndex = value;
                OnPropertyChanged(nameof(MultimediaStorageTypeSelectedIndex));
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Validate runs before loading so that errors such as "no level checked" show as soon as
        /// the tab opens.
        /// </summary>
        public async Task Init()
        {
            if (_inited)
            {
                return;
            }
            Validate();
            await LoadLevels();
            _inited = true;
        }
        

        /// <summary>
        /// Suggests a default file name with the .db filter; TargetDatabase changes only when the
        /// user confirms, so cancelling keeps the previous choice.
        /// </summary>
        public void BrowseTarget()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = $"{LocalizationHelper.GetLocalized("SQLiteDatabases")}|*.db",
                FileName = "iSiMan.db"

            };

            var result = dialog.ShowDialog();
            if (result == true)
            {
                TargetDatabase = dialog.FileName;
            }

        }

        /// <summary>
        /// The folder dialog starts in the current attachments folder if one is set, otherwise in
        /// the folder of the chosen target database.
        /// </summary>
        public void BrowseAttachmentsPath()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (!string.IsNullOrEmpty(AttachmentsPath))
                {
                    dialog.SelectedPath = AttachmentsPath;

                }
                else if (!string.IsNullOrEmpty(TargetDatabase))
                {
                    dialog.SelectedPath = Path.GetDirectoryName(TargetDatabase);
                }

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    AttachmentsPath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Returns true only when the export completes with an empty log; it returns false when
        /// CanExport is false, when the log has entries, or when an exception is caught.
        /// </summary>
        public async Task<bool> Export()
        {
            bool result = false;

            if (CanExport)
            {
                ProgressDialogController pd = null;
                try
                {
                    pd = await Parent.ShowProgressDialog();
                    pd.Width = 500;

                    using (Isiman5Export isiman5Export = new Isiman5Export(Database))
                    {
                        // The export runs on the thread pool so the UI and the progress dialog
                        // stay responsive; progress goes through pd.ProgressReporter.
                        await Task.Run(async () =>
                        {
                            App.Model.Filter filter = null;
                            Dictionary<string, List<Guid>> filteredData = null;

                            // The filter is passed only if the user ticked ApplyFilter and a
                            // filter actually exists; otherwise null goes for both filter
                            // arguments.
                            if (ApplyFilter && IsFilterSet)
                            {
                                filter = _filter;
                                filteredData = _filteredData;
                            }

                            // Index 0 selects database storage; every other index, including the
                            // default 1, selects the filesystem.
                            var multimediaStorageType = MultimediaStorageTypeSelectedIndex == 0 
                                ? MultimediaStorage.StorageTypes.Internal : MultimediaStorage.StorageTypes.External;

                            await (isiman5Export.Export(_projects, TargetDatabase, CheckedLevels, filter, filteredData,
                                ExportMultimediaFiles, AttachmentsPath, multimediaStorageType, pd.ProgressReporter));
                        });
                        pd.CloseDialog();
                        pd = null;

                        // A non-empty log is shown as a warning and result stays false, even
                        // though the export ran to the end.
                        var exportLog = isiman5Export.ExportLog; 
                        if (!string.IsNullOrEmpty(exportLog))
                        {
                            await Parent.ShowMessageDialog(LocalizationHelper.GetLocalized("ExportLog"), exportLog, MessageDialogButtons.Ok, MessageDialogIcons.Warning);
                        }
                        else
                        {
                            await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ExportSuccessfull"));

                            result = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any failure from the dialog, export or log display is logged and shown as
                    // its message, and false is returned.
                    Log.Error(ex);
                    pd?.CloseDialog();
                    await Parent.ShowErrorDialog(ex.Message);
                }
            }

            return result;
        }

        #endregion

        #region Helpers

        public bool CanExport => IsValid;

        #endregion

        #region load log

        /// <summary>
        /// Loading stays true while the trees are built, so LevelPropertyChanged ignores the
        /// IsChecked values set during construction; one explicit UpdateCheckedLevelsList at the
        /// end picks up the initial state instead.
        /// </summary>
        private async Task LoadLevels()
        {
            Loading = true;

            Caliburn.Micro.Execute.OnUIThread(() => { Levels.Clear(); });
            foreach (var _project in _projects)
            {
                // A synthetic root per project, not backed by a level, holds that project's
                // top-level levels; the empty property name subscribes it to every property
                // change.
                var root = new LevelDto(null) { Name = _project.Name, Depth = 0, CheckWhenSelected = false };
                PropertyChangedEventManager.AddHandler(root, LevelPropertyChanged, String.Empty);
                await Task.Run(() =>
                {
                    // The query below runs with RecordStateFilterEnabled switched off on the
                    // repository context.
                    Repository.Context.RecordStateFilterEnabled = false;
                    // Collects every level of all the project's level settings, ordered by depth
                    // so that each parent is handled before its children.
                    var allLevels = Repository.GetQueryable<Data.Models.Project>()
                        .Where(x => x.Guid == _project.Guid)
                        .SelectMany
                        (
                            x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels)
                        )
                        .Include(x => x.LevelSettings)
                        .OrderBy(x => x.LevelSettings.Depth)
                        .ToList();


                    // Maps level Guid to its DTO so children can find their parent. Example: L1 at
                    // depth 1 has no parent and goes under root and into dict; L2 at depth 2 with
                    // parent L1 then finds dict[L1]. A parent not seen yet throws
                    // KeyNotFoundException, and a repeated Guid throws on Add.
                    var dict = new Dictionary<Guid, LevelDto>();
                    foreach (var level in allLevels)
                    {
                        var levelDto = CreateLevelDto(level);
                        if (level.ParentLevel == null)
                        {
                            root.AddChild(levelDto);
                        }
                        else
                        {
                            dict[level.ParentLevel.Guid].AddChild(levelDto);
                        }

                        dict.Add(levelDto.Guid, levelDto);
                    }

                    // Expanding the root shows the project's first level of levels straight away.
                    root.IsExpanded = true;

                });

                // The tree is built off the UI thread, and only the finished root is added to the
                // bound collection, on the UI thread.
                Caliburn.Micro.Execute.OnUIThread(() => { Levels.Add(root); });
            }

            Loading = false;

            UpdateCheckedLevelsList();
        }

        /// <summary>
        /// Walks every tree in pre-order, roots included, and keeps the checked items.
        /// CheckedLevels is replaced only when its content differs, so repeated timer ticks with no
        /// real change raise no change notification and no revalidation.
        /// </summary>
        private void UpdateCheckedLevelsList()
        {
            var checkedLevelsList = Levels.FlattenPreOrder(x => x.ChildItems).Where(y => y.IsChecked).ToObservableCollection();
            if (!CheckedLevels.ContentEquals(checkedLevelsList))
            {
                CheckedLevels = checkedLevelsList;
            }
        }

        /// <summary>
        /// Shared handler for every level and root; only IsChecked changes outside loading restart
        /// the debounce timer.
        /// </summary>
        private void LevelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Loading)
            {
                return;
            }

            if (e.PropertyName == nameof(LevelDto.IsChecked))
            {
                _levelDtoCheckTimer.Stop();
                _levelDtoCheckTimer.Start();
            }
        }

        private LevelDto CreateLevelDto(Data.Models.Level level)
        {
            var dto = LevelDto.Create(level);
            dto.CheckWhenSelected = false;

            // PropertyChangedEventManager subscribes weakly, so the level DTOs hold no strong
            // reference to this view model.
            PropertyChangedEventManager.AddHandler(dto, LevelPropertyChanged, String.Empty);
            return dto;
        }

        #endregion

        #region Validators

        /// <summary>
        /// The value argument is ignored and the check reads the instance from the context: no
        /// checked level makes it invalid, and the error is attached to Levels.
        /// </summary>
        public static ValidationResult ValidateLevels(object _, ValidationContext context)
        {
            if (((ExportIsiman5ViewModel)context.ObjectInstance).CheckedLevels.Count == 0)
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.LevelRequired"), new List<string> { nameof(Levels) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// The folder is required only when multimedia export is on and folder storage (index 1) is
        /// chosen. Example: export on, index 1, empty path gives an error; index 0 with an empty
        /// path passes.
        /// </summary>
        public static ValidationResult ValidateAttachmentsPath(object _, ValidationContext context)
        {
            ExportIsiman5ViewModel vm = (ExportIsiman5ViewModel)context.ObjectInstance;

            if (vm.ExportMultimediaFiles && vm.MultimediaStorageTypeSelectedIndex == 1
                && string.IsNullOrEmpty(vm.AttachmentsPath))
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { nameof(AttachmentsPath) });
            }

            return ValidationResult.Success;
        }
        #endregion



    }




}
