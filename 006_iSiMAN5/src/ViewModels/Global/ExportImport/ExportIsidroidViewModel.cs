/*
 * Backs one export tab: it builds a tree of levels per project, tracks which levels are checked,
 * lets the user choose a target database and runs the export. Init must run first; it validates,
 * probes portable devices and builds Levels, while Loading keeps check changes from being handled.
 * Each IsChecked change restarts a short one-shot timer that rebuilds CheckedLevels, which drives
 * validation and so CanExport. The target is a local file or a device path; for a device, Export
 * writes a temp file and then uploads it.
 */
using MediaDevices;
using Microsoft.Win32;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CalroNia.Wpf;
using CalroNia.Wpf.Extensions;
using Timer = System.Timers.Timer;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    public class ExportIsidroidViewModel : ViewModelBase, IExportTab, IChild<ExportViewModel>
    {
        /// <summary>
        /// One-shot 200 ms timer that each IsChecked change restarts. A burst of checks, such as a
        /// parent cascading to its children, causes one rebuild of CheckedLevels 200 ms after the
        /// last change. With no SynchronizingObject set, Elapsed runs on a thread-pool thread.
        /// </summary>
        private readonly Timer _levelDtoCheckTimer = new Timer(200) {AutoReset = false};
        private readonly List<ProjectDto> _projects;
        private bool _inited;
        private string _title;
        private ExportViewModel _parent;
        private string _targetDatabase;
        private ObservableCollection<LevelDto> _levels = new ObservableCollection<LevelDto>();
        private ObservableCollection<LevelDto> _checkedLevels = new ObservableCollection<LevelDto>();
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;
        /// <summary>
        /// Set only by ExternalDevice and cleared by LocalFile. When it is not null, Export writes
        /// to a temp file and uploads it to this device instead of writing TargetDatabase directly.
        /// </summary>
        private MediaDevice _externalDevice;
        private bool _applyFilter;
        private bool _exportMultimediaFiles;

        internal ExportIsidroidViewModel(ExportViewModel parent, IDatabase database, List<ProjectDto> projects, Filter filter, Dictionary<string, List<Guid>> filteredData) 
            : base(database)
        {
            Title = LocalizationHelper.GetLocalized("iSiDroid5Export");
            Parent = parent;
            _projects = projects;
            _filter = filter;
            _filteredData = filteredData;

            _levelDtoCheckTimer.Elapsed += (o, e) => UpdateCheckedLevelsList();

            // CanExport is only IsValid, so bindings on it must be told whenever validity changes.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanExport));
                }
            };
        }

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

        /// <summary>
        /// ValidateLevels checks CheckedLevels, not this collection, so the "no level checked"
        /// error is reported on the level tree.
        /// </summary>
        [CustomValidation(typeof(ExportIsidroidViewModel), nameof(ValidateLevels))]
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

        /// <summary>
        /// Marked to validate Levels as well, so replacing this collection re-runs ValidateLevels.
        /// </summary>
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
        /// A null filter or null filtered-data dictionary counts as not set; either a set filter or
        /// at least one filtered entry makes this true.
        /// </summary>
        public bool IsFilterSet => _filter is {IsFilterSet: true} || _filteredData is {Count: > 0};

        public bool ApplyFilter
        {
            get => _applyFilter;
            set
            {
                if (_applyFilter == value)
                {
                    return;
                }
                
                _applyFilter = value;
                OnPropertyChanged(nameof(ApplyFilter));
            }
        }

        public bool ExportMultimediaFiles
        {
            get => _exportMultimediaFiles;
            set
            {
                if (_exportMultimediaFiles == value)
                {
                    return;
                }

                _exportMultimediaFiles = value;
                OnPropertyChanged(nameof(ExportMultimediaFiles));
            }
        }

        /// <summary>
        /// Guarded so that activating the tab again does not reload the tree. Validate runs while
        /// CheckedLevels is still empty, so the level-required error shows from the start.
        /// </summary>
        public async Task Init()
        {
            if (!_inited)
            {
                Validate();
                LoadDevices();
                await LoadLevels();
                _inited = true;
            }
        }

        /// <summary>
        /// Choosing a local file clears any device chosen earlier, so Export writes straight to
        /// this path.
        /// </summary>
        public void LocalFile()
        {
            var selectFileDialog = new SaveFileDialog
            {
                Filter = $"{LocalizationHelper.GetLocalized("SQLiteDatabases")}|*.db",
                FileName = "iSiMan.db"
            };

            if (selectFileDialog.ShowDialog() == true)
            {
                TargetDatabase = selectFileDialog.FileName;
                _externalDevice = null;
            }
        }

        /// <summary>
        /// Declared async void, so exceptions cannot reach the caller; they are logged and shown
        /// here instead. The chooser's FullPath starts with the device's friendly name, which
        /// Export strips off later.
        /// </summary>
        public async void ExternalDevice()
        {
            try
            {
                var vm = new DeviceChooserViewModel();
                var result = await Parent.ShowDialog(vm);

                if (result.Type == DialogResultType.Ok)
                {
                    TargetDatabase = vm.FullPath;
                    _externalDevice = vm.SelectedDevice;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Parent.ShowErrorDialog(e.Message);
            }
        }

        public async Task<bool> Export()
        {
            // When validation fails, this returns false without showing any dialog.
            if (CanExport)
            {
                ProgressDialogController pd = null;
                try
                {
                    pd = await Parent.ShowProgressDialog();
                    
                    pd.Width = 500;

                    using (var exporter = new Isiman5Export(Database))
                    {
                        await Task.Run(async () =>
                        {
                            Filter filter = null;
                            Dictionary<string, List<Guid>> filteredData = null;

                            // The filter is used only when the user opted in and a filter exists;
                            // otherwise null is passed for both.
                            if (ApplyFilter && IsFilterSet)
                            {
                                filter = _filter;
                                filteredData = _filteredData;
                            }

                            var targetPath = TargetDatabase;

                            // A device path is not a local file path, so the exporter writes to a
                            // temp .db first.
                            if (_externalDevice != null)
                            {
                                targetPath = CalroNia.Wpf.Tools.Io.CreateTempFile(Program.TempDir, ".db");
                            }

                            await exporter.Export(_projects, targetPath, CheckedLevels, filter, filteredData,
                                ExportMultimediaFiles, null, 0, pd.ProgressReporter);

                            if (_externalDevice != null)
                            {
                                // Example: TargetDatabase "Phone\Internal
                                // storage\iSiMan\iSiMan.db" with FriendlyName "Phone" gives
                                // "\Internal storage\iSiMan\iSiMan.db" and the directory
                                // "\Internal storage\iSiMan". Only the leading name is removed.
                                var targetPathWithoutRoot = TargetDatabase.Substring(_externalDevice.FriendlyName.Length);
                                var targetDirectoryPath = System.IO.Path.GetDirectoryName(targetPathWithoutRoot);
                                
                                _externalDevice.Connect();
                                _externalDevice.CreateDirectory(targetDirectoryPath);

                                // Any existing file is deleted first, so the upload replaces the
                                // old database.
                                if (_externalDevice.FileExists(targetPathWithoutRoot))
                                {
                                    _externalDevice.DeleteFile(targetPathWithoutRoot);
                                }

                                _externalDevice.UploadFile(targetPath, targetPathWithoutRoot);
                                _externalDevice.Disconnect();
                            }
                        });

                        // The progress dialog is closed before any result dialog is shown.
                        pd.CloseDialog(null);

                        var log = exporter.ExportLog;

                        // A non-empty log is shown as a warning, and the method returns false even
                        // though the export ran to completion.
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
                    Log.Error(e);
                    pd?.CloseDialog();
                    await Parent.ShowErrorDialog(e.Message);
                }
            }

            return false;
        }

        public bool CanExport => IsValid;

        /// <summary>
        /// Each project becomes an unchecked root node holding its level tree. The database query
        /// runs on a worker task, and Levels is changed only on the UI thread.
        /// </summary>
        private async Task LoadLevels()
        {
            Loading = true;

            Caliburn.Micro.Execute.OnUIThread(() => Levels.Clear());

            foreach (var project in _projects)
            {
                var root = new LevelDto(null)
                {
                    Name = project.Name,
                    Depth = 0,
                    CheckWhenSelected = false
                };

                // A weak handler; the empty property name subscribes to every property change of
                // the node.
                PropertyChangedEventManager.AddHandler(root, LevelPropertyChanged, "");

                await Task.Run(() =>
                {
                    Repository.Context.RecordStateFilterEnabled = false;

                    // Ordering by LevelSettings.Depth puts parents before children, so lookup
                    // already holds a level's parent when the level is reached. A parent that came
                    // later would throw KeyNotFoundException.
                    var levels = Repository.GetQueryable<iSiMAN5.Data.Models.Project>()
                        .Where(x => x.Guid == project.Guid)
                        .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels))
                        .Include(x => x.LevelSettings)
                        .OrderBy(x => x.LevelSettings.Depth)
                        .ToList();

                    var lookup = new Dictionary<Guid, LevelDto>();

                    foreach (var level in levels)
                    {
                        var item = CreateLevelDto(level);

                        if (level.ParentLevel == null)
                        {
                            root.AddChild(item);
                        }
                        else
                        {
                            lookup[level.ParentLevel.Guid].AddChild(item);
                        }

                        // Add throws if two levels share a Guid.
                        lookup.Add(item.Guid, item);
                    }

                    root.IsExpanded = true;
                });

                // The root joins Levels only after its whole subtree is built.
                Caliburn.Micro.Execute.OnUIThread(() => Levels.Add(root));
            }

            Loading = false;

            // Check changes during loading were ignored, so one rebuild here picks up levels that
            // are already checked.
            UpdateCheckedLevelsList();
        }

        /// <summary>
        /// Connects to the first device found, reads its drives and root directories, and
        /// disconnects. The results are discarded, and nothing happens when no device is present.
        /// </summary>
        private void LoadDevices()
        {
            var d = MediaDevice.GetDevices().ToList();

            if (d.Count > 0)
            {
                var device = d[0];

                device.Connect();
                device.GetDrives();
                device.GetDirectories("/");
                device.Disconnect();
            }
        }

        private void UpdateCheckedLevelsList()
        {
            // Pre-order flattening keeps the list in tree order: each parent comes before its
            // children, and projects keep their order.
            var checkedLevels = Levels
                .FlattenPreOrder(x => x.ChildItems)
                .Where(y => y.IsChecked)
                .ToObservableCollection();

            // The collection is replaced only when its content changed, so PropertyChanged and
            // revalidation fire only for real changes. This also runs on the timer's thread.
            if (!CheckedLevels.ContentEquals(checkedLevels))
            {
                CheckedLevels = checkedLevels;
            }
        }

        private void LevelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // During LoadLevels, nodes being built raise changes; these are skipped and handled by
            // the single rebuild at the end.
            if (Loading)
            {
                return;
            }

            if (e.PropertyName == nameof(LevelDto.IsChecked))
            {
                // Stopping and then starting restarts the 200 ms countdown.
                _levelDtoCheckTimer.Stop();
                _levelDtoCheckTimer.Start();
            }
        }

        private LevelDto CreateLevelDto(Data.Models.Level level)
        {
            var dto = LevelDto.Create(level);
            dto.CheckWhenSelected = false;

            PropertyChangedEventManager.AddHandler(dto, LevelPropertyChanged, "");

            return dto;
        }

        /// <summary>
        /// Must be public static for CustomValidationAttribute. The value argument is ignored, and
        /// the instance's CheckedLevels is read instead; an empty set gives an error tied to
        /// Levels.
        /// </summary>
        public static ValidationResult ValidateLevels(object a, ValidationContext context)
        {
            var containingObject = (ExportIsidroidViewModel) context.ObjectInstance;

            if (containingObject.CheckedLevels.Count == 0)
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.LevelRequired"), new List<string>
                {
                    nameof(Levels)
                });
            }

            return ValidationResult.Success;
        }
    }
}
