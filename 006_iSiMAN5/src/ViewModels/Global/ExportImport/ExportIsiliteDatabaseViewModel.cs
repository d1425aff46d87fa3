/*
 * Drives the export tab for a portable field database. Init validates and then builds a checkable
 * tree of the project's levels. A one-shot timer keeps CheckedLevels in step with the user's
 * ticks. Export passes the chosen settings to IsiLiteExport on a background task and then shows
 * either the export log as a warning or a success message. Init must run before Export, because
 * until the tree is loaded CheckedLevels is empty and ValidateLevels fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Caliburn.Micro;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using CollectionExtensions = CalroNia.Wpf.Extensions.CollectionExtensions;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    public class ExportIsiliteDatabaseViewModel : ViewModelBase, IExportTab, iSiMAN5.ViewModels.Interfaces.IChild<ExportViewModel>
    {
        /// <summary>
        /// Debounce timer: AutoReset is false, so it fires once, 200 ms after the last restart. A
        /// burst of IsChecked changes rebuilds CheckedLevels only once. Elapsed is raised on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private readonly Timer _levelDtoCheckTimer = new Timer(200) {AutoReset = false};
        private readonly ProjectDto _project;
        /// <summary>
        /// Set only after LoadLevels finishes, so later Init calls return without reloading the
        /// tree.
        /// </summary>
        private bool _inited;

        private readonly Filter _filter;
        /// <summary>
        /// Ids keyed by string. Like _filter, these reach the exporter only when ApplyFilter is on
        /// and IsFilterSet is true.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _filteredData;

        private string _title;
        private ExportViewModel _parent;
        private string _targetDatabase;
        private string _attachmentsPath;
        private bool _exportMultimediaFiles;
        /// <summary>
        /// Index 0 exports diameters. Any other index sets StemCircumference on the exporter, so
        /// the default of 1 exports circumferences.
        /// </summary>
        private int _diamCircSelectedIndex = 1;
        private List<CoordinateSystem> _coordinateSystems;
        private CoordinateSystem _coordinateSystem;
        private ObservableCollection<LevelDto> _levels = new();
        private ObservableCollection<LevelDto> _checkedLevels = new();
        private bool _applyFilter;

        internal ExportIsiliteDatabaseViewModel(ExportViewModel parent, IDatabase database, ProjectDto project, Filter filter,
            Dictionary<string, List<Guid>> filteredData)
            : base(database)
        {
            Title = LocalizationHelper.GetLocalized("iSiLite");
            Parent = parent;

            _project = project;
            _filter = filter;
            _filteredData = filteredData;

            // Runs UpdateCheckedLevelsList on the timer's thread once the debounce period has
            // passed.
            _levelDtoCheckTimer.Elapsed += (o, e) => { UpdateCheckedLevelsList(); };

            CoordinateSystems = CoordinateSystem.KnownCrs.ToList();
            // Picks EPSG 4326 if KnownCrs contains it. Otherwise FirstOrDefault leaves the
            // required CoordinateSystem null.
            CoordinateSystem = CoordinateSystems.Where(x => x.EpsgCode == 4326).FirstOrDefault();

            PropertyChanged += (o, e) =>
            {
                // CanExport is computed from IsValid and has no setter, so its change notice is
                // relayed here for bindings.
                if (e.PropertyName == nameof(IsValid)) OnPropertyChanged(nameof(CanExport));
            };
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public ExportViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public string TargetDatabase
        {
            get => _targetDatabase;
            set
            {
                if (string.Equals(_targetDatabase, value, StringComparison.Ordinal)) return;
                _targetDatabase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ValidateAttachmentsPath requires a path only while ExportMultimediaFiles is true.
        /// </summary>
        [CustomValidation(typeof(ExportIsiliteDatabaseViewModel), nameof(ValidateAttachmentsPath))]
        public string AttachmentsPath
        {
            get => _attachmentsPath;
            set
            {
                if (string.Equals(_attachmentsPath, value, StringComparison.Ordinal)) return;
                _attachmentsPath = value;
                OnPropertyChanged();
            }
        }

        [ValidateAlso(nameof(AttachmentsPath))]
        public bool ExportMultimediaFiles
        {
            get => _exportMultimediaFiles;
            set
            {
                if (_exportMultimediaFiles == value) return;
                _exportMultimediaFiles = value;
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

        [CustomValidation(typeof(ExportIsiliteDatabaseViewModel), nameof(ValidateLevels))]
        public ObservableCollection<LevelDto> Levels
        {
            get => _levels;
            set
            {
                if (Equals(Levels, value)) return;
                _levels = value;
                OnPropertyChanged();
            }
        }

        [ValidateAlso(nameof(Levels))]
        public ObservableCollection<LevelDto> CheckedLevels
        {
            get => _checkedLevels;
            set
            {
                if (Equals(CheckedLevels, value)) return;
                _checkedLevels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the filter object reports itself
        /// set or at least one filtered-id entry exists. Either field may be null.
        /// </summary>
        public bool IsFilterSet => _filter != null && _filter.IsFilterSet || _filteredData != null && _filteredData.Count > 0;

        public bool ApplyFilter
        {
            get => _applyFilter;
            set
            {
                if (_applyFilter == value) return;
                _applyFilter = value;
                OnPropertyChanged();
            }
        }

        public async Task Init()
        {
            if (_inited) return;

            // Validates before loading so the empty CheckedLevels is reported at once. The list is
            // rebuilt at the end of LoadLevels.
            Validate();
            await LoadLevels();

            _inited = true;
        }

        public void BrowseTarget()
        {
            var dialog = new SaveFileDialog()
            {
                Filter = $"{LocalizationHelper.GetLocalized("SDFDatabases")}|*.sdf",
                FileName = "datasdf.sdf"
            };

            // ShowDialog returns bool?, and only true counts; cancelling leaves TargetDatabase
            // unchanged.
            if (dialog.ShowDialog() == true) TargetDatabase = dialog.FileName;
        }

        public void BrowseAttachments()
        {
            using (var folderDlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The folder dialog starts in the current attachments folder, else in the target
                // database's folder, else at its own default.
                if (!string.IsNullOrEmpty(AttachmentsPath)) folderDlg.SelectedPath = AttachmentsPath;
                else if (!string.IsNullOrEmpty(TargetDatabase)) folderDlg.SelectedPath = Path.GetDirectoryName(TargetDatabase);

                if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) AttachmentsPath = folderDlg.SelectedPath;
            }
        }

        public async Task<bool> Export()
        {
            // Invalid settings return false without opening any dialog.
            if (!CanExport) return false;

            try
            {
                var pd = await Parent.ShowProgressDialog();
                pd.Width = 500;

                // The exporter is disposed when the using block ends, which is after the result
                // dialogs close.
                using (var exporter = new IsiLiteExport(Database) {StemCircumference = DiamCircSelectedIndex != 0})
                {
                    // Runs the export off the UI thread; pd.ProgressReporter carries progress back
                    // to the dialog.
                    try
                    {
                    await Task.Run(async () =>
                    {
                        Filter filter = null;
                        Dictionary<string, List<Guid>> filteredIds = null;

                        // When no filter is wanted or none exists, both filter and filteredIds are
                        // passed as null.
                        if (ApplyFilter && IsFilterSet)
                        {
                            filter = _filter;
                            filteredIds = _filteredData;
                        }

                        await exporter.Export(_project, TargetDatabase, CheckedLevels, CoordinateSystem, filter, filteredIds,
                            ExportMultimediaFiles, AttachmentsPath, pd.ProgressReporter);
                    });
                    }
                    catch
                    {
                        pd.CloseDialog();
                        throw;
                    }

                    pd.CloseDialog();

                    var log = exporter.ExportLog;

                    // A non-empty log counts as failure: the warnings are shown and false is
                    // returned, even though Export finished without throwing.
                    if (!string.IsNullOrEmpty(log))
                    {
                        await Parent.ShowMessageDialog(LocalizationHelper.GetLocalized("ExportLog"), log,
                            MessageDialogButtons.Ok, MessageDialogIcons.Warning);
                        return false;
                    }

                    await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ExportSuccessfull"));
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception from the dialogs or the export is logged and shown, and the method
                // falls through to return false.
                Log.Error(e);
                await Parent.ShowErrorDialog(e.Message);
            }

            return false;
        }

        public bool CanExport => IsValid;

        private async Task LoadLevels()
        {
            // While Loading is true, LevelPropertyChanged ignores changes, so building the tree
            // never starts the timer.
            Loading = true;

            // The root node stands for the project itself, not for a Level, and has depth 0.
            var root = new LevelDto(null) {Name = _project.Name, Depth = 0, CheckWhenSelected = false};
            // The weak event manager does not let the DTO keep the view model alive. string.Empty
            // subscribes to every property.
            PropertyChangedEventManager.AddHandler(root, LevelPropertyChanged, string.Empty);

            await Task.Run(() =>
            {
                Repository.Context.RecordStateFilterEnabled = false;

                // Ordering by LevelSettings.Depth puts each parent before its children, so dict
                // already holds the parent when a child arrives. For example, a depth-0 level is
                // attached to root and stored by Guid, and a depth-1 level then finds it in dict.
                // A child that arrived first would make the dictionary lookup throw
                // KeyNotFoundException.
                var levels = Repository.GetQueryable<iSiMAN5.Data.Models.Project>().Where(x => x.Guid == _project.Guid)
                    .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels))
                    .Include(x => x.LevelSettings).OrderBy(x => x.LevelSettings.Depth).ToList();

                var dict = new Dictionary<Guid, LevelDto>();

                foreach (var level in levels)
                {
                    var dto = CreateLevelDto(level);

                    if (level.ParentLevel == null) root.AddChild(dto);
                    else dict[level.ParentLevel.Guid].AddChild(dto);

                    dict.Add(dto.Guid, dto);
                }

                // Expanded before the tree reaches the bound Levels collection.
                root.IsExpanded = true;
            });

            // Levels is bound to the view, so it is replaced on the UI thread.
            Execute.OnUIThread(() =>
            {
                Levels.Clear();
                Levels.Add(root);
            });

            Loading = false;
            // Runs after Loading is cleared, so any levels checked while the tree was built appear
            // in CheckedLevels.
            UpdateCheckedLevelsList();
        }

        private void UpdateCheckedLevelsList()
        {
            // The pre-order walk lists parents before children, and it includes the root if the
            // root is checked.
            var checkedLevels = Levels.FlattenPreOrder(x => x.ChildItems!).Where(y => y.IsChecked).ToObservableCollection();

            // Replacing the collection only when its content differs avoids needless change
            // notices and revalidation.
            if (!CollectionExtensions.ContentEquals(CheckedLevels, checkedLevels)) CheckedLevels = checkedLevels;
        }

        private void LevelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Loading) return;

            if (e.PropertyName == nameof(LevelDto.IsChecked))
            {
                // Stop then Start restarts the 200 ms countdown on each tick.
                _levelDtoCheckTimer.Stop();
                _levelDtoCheckTimer.Start();
            }
        }

        private LevelDto CreateLevelDto(Data.Models.Level level)
        {
            var dto = LevelDto.Create(level);
            // Same setting as the root node, so every node in the tree behaves alike.
            dto.CheckWhenSelected = false;
            PropertyChangedEventManager.AddHandler(dto, LevelPropertyChanged, string.Empty);
            return dto;
        }

        public static ValidationResult ValidateLevels(object c, ValidationContext context)
        {
            // The error is attached to Levels rather than CheckedLevels, so it is reported against
            // the tree the user edits.
            if (((ExportIsiliteDatabaseViewModel) context.ObjectInstance).CheckedLevels.Count == 0)
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.LevelRequired"), new List<string> { nameof(Levels) });

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateAttachmentsPath(object c, ValidationContext context)
        {
            var vm = (ExportIsiliteDatabaseViewModel)context.ObjectInstance;

            // For example, ExportMultimediaFiles true with an empty path returns
            // Messages.Required, while false with an empty path returns Success.
            if (vm.ExportMultimediaFiles && string.IsNullOrEmpty(vm.AttachmentsPath))
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { nameof(AttachmentsPath) });

            return ValidationResult.Success;
        }
    }
}
