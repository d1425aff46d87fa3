/*
 * Imports projects from a native ".db" database that the parent import dialog has opened.
 * OpenDatabase must run first. It opens the source through the Isiman5Import helper, reads how
 * that source stores media, and then lists the source projects. Each project gets a name not yet
 * used in the destination, and sync options are enabled when its sync Guid matches a destination
 * project. Every project starts checked, and each later check change recounts
 * CheckedProjectsCount. Import passes the checked projects, the media choice and path, and a
 * progress reporter to the helper, and returns the helper's log with the imported projects. The
 * helper is created and disposed by this view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using Export = iSiMAN5.App.ExportImport;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    public class ImportIsiman5ViewModel : ViewModelBase, IDatabaseImportViewModel, IChild<ImportViewModel>
    {
        /// <summary>
        /// Holds the opened source database for GetProjects, GetSourceMultimediaStorage and
        /// ImportProjects. It is disposed in Dispose.
        /// </summary>
        readonly Export.Isiman5Import _isiman5Import;

        List<ProjectImportDto> _projects;
        int _checkedProjectsCount;
        bool _importMultimediaFiles;
        string _sourceMultimediaStoragePath;
        bool _sourceMultimediaStoragePathVisible;

        public ImportIsiman5ViewModel(IDatabase database, ImportViewModel parent) : base(database)
        {
            Parent = parent;
            _isiman5Import = new Export.Isiman5Import(database);
        }

        public List<ProjectImportDto> Projects
        {
            get => _projects;
            set
            {
                if (object.Equals(this.Projects, value))
                    return;

                _projects = value;
                OnPropertyChanged(nameof(Projects));
            }
        }

        /// <summary>
        /// Recomputed from Projects by UpdateCheckedProjectsCount after loading and whenever a
        /// project's IsChecked changes.
        /// </summary>
        [MinLocalized(1)]
        public int CheckedProjectsCount
        {
            get => _checkedProjectsCount;
            set
            {
                if (_checkedProjectsCount == value)
                    return;

                _checkedProjectsCount = value;
                OnPropertyChanged(nameof(CheckedProjectsCount));
            }
        }

        public bool ImportMultimediaFiles
        {
            get => _importMultimediaFiles;
            set
            {
                if (_importMultimediaFiles == value)
                    return;

                _importMultimediaFiles = value;
                OnPropertyChanged(nameof(ImportMultimediaFiles));
            }
        }

        public string SourceMultimediaStoragePath
        {
            get => _sourceMultimediaStoragePath;
            set
            {
                if (string.Equals(_sourceMultimediaStoragePath, value, StringComparison.Ordinal))
                    return;

                _sourceMultimediaStoragePath = value;
                OnPropertyChanged(nameof(SourceMultimediaStoragePath));
            }
        }

        /// <summary>
        /// Set only by LoadSourceMultimediaStorageInfo, from the storage type of the source
        /// database.
        /// </summary>
        public bool SourceMultimediaStoragePathVisible
        {
            get => _sourceMultimediaStoragePathVisible;
            private set
            {
                if (_sourceMultimediaStoragePathVisible == value)
                    return;

                _sourceMultimediaStoragePathVisible = value;
                OnPropertyChanged(nameof(SourceMultimediaStoragePathVisible));
            }
        }

        public ImportViewModel Parent { get; }

        /// <summary>
        /// Chooses the starting folder in this order: the current path, then the folder of the
        /// parent's source file, then the dialog default. For example, a source file
        /// "D:\data\old.db" starts the dialog at "D:\data". Cancelling leaves the path unchanged.
        /// </summary>
        public void BrowseSourceMultimediaStoragePath()
        {
            using (var fd = new FolderBrowserDialog())
            {
                if (!string.IsNullOrEmpty(SourceMultimediaStoragePath))
                {
                    fd.SelectedPath = SourceMultimediaStoragePath;
                }
                else if (!string.IsNullOrEmpty(Parent.SourceDatabase))
                {
                    fd.SelectedPath = System.IO.Path.GetDirectoryName(Parent.SourceDatabase);
                }

                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SourceMultimediaStoragePath = fd.SelectedPath;
                }
            }
        }

        public void CheckAll()
        {
            // Projects stays null until a database is opened. Each IsChecked change fires the
            // handler added in LoadSourceProjects, so the count updates for every project.
            if (Projects != null)
                Projects.ForEach(x => x.IsChecked = true);
        }

        public void UncheckAll()
        {
            if (Projects != null)
                Projects.ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Requires OpenDatabase to have loaded Projects first. Only checked projects are passed,
        /// and the helper's ImportLog is read after the import task has finished.
        /// </summary>
        public async Task<(string importLog, List<ProjectDto> importedProjects)> Import(IProgress<CalroNia.Wpf.Tools.ProgressState> progress)
        {
            var list = await _isiman5Import.ImportProjects(
                    Projects.FindAll(x => x.IsChecked),
                    ImportMultimediaFiles,
                    SourceMultimediaStoragePath,
                    progress);

            return (_isiman5Import.ImportLog, list);
        }

        public void OpenDatabase(string path)
        {
            // The source must be open before the storage info and the project list can be read
            // from it.
            _isiman5Import.OpenSourceDatabase(path);

            LoadSourceMultimediaStorageInfo();

            LoadSourceProjects();
        }

        void LoadSourceProjects()
        {
            var sourceProjects = _isiman5Import.GetProjects();

            using (var repository = Database.GetRepository())
            {
                // The destination projects are materialized once, so the naming and sync checks
                // below do not query the repository again.
                var destProjects = repository.GetQueryable<Data.Models.Project>().Select(x => new { x.Name, x.Guid, x.RecordState }).ToList();

                // Each new name is added to this list, so two source projects with the same name
                // also end up with different names.
                var currentProjectNames = destProjects.Select(x => x.Name).ToList();

                foreach (var sourceProject in sourceProjects)
                {
                    var name = sourceProject.OriginalName;
                    var i = 0;
                    // Appends an increasing number until the name is free. For example, with
                    // "Park" and "Park 1" already present, "Park" becomes "Park 2". The comparison
                    // is case-sensitive.
                    while (currentProjectNames.Contains(name))
                    {
                        name = sourceProject.OriginalName + " " + (++i);
                    }
                    currentProjectNames.Add(name);

                    sourceProject.ImportedName = name;

                    // Sync options are offered only when the source's sync Guid equals the Guid of
                    // an existing destination project. The mode index is then set to 2 and the
                    // target's name is recorded.
                    if (sourceProject.SynchronizationGuid != null)
                    {
                        var syncProject = destProjects.FirstOrDefault(x => x.Guid == sourceProject.SynchronizationGuid.Value);

                        if (syncProject != null)
                        {
                            sourceProject.CanSynchronize = true;
                            sourceProject.CanOverwrite = true;
                            sourceProject.ModeSelectedIndex = 2;
                            sourceProject.SynchronizingTargetName = syncProject.Name;
                        }
                    }

                    // IsChecked is set before the handler is attached, so this assignment triggers
                    // no recount. The single recount after the loop covers every project.
                    sourceProject.IsChecked = true;
                    sourceProject.PropertyChanged += (o, e) =>
                    {
                        if (e.PropertyName == nameof(ProjectImportDto.IsChecked))
                        {
                            UpdateCheckedProjectsCount();
                        }
                    };
                }
            }

            Projects = sourceProjects;
            UpdateCheckedProjectsCount();
        }

        void UpdateCheckedProjectsCount()
        {
            // A null project list counts as zero.
            CheckedProjectsCount = (Projects == null) ? 0 : Projects.Where(x => x.IsChecked).Count();
        }

        void LoadSourceMultimediaStorageInfo()
        {
            var storageInfo = _isiman5Import.GetSourceMultimediaStorage();

            // Media stored inside the database hides the path field. Media stored in a project
            // path shows the field and prefills it from the source. Any other storage type leaves
            // both values unchanged.
            if (storageInfo.StorageType == MultimediaStorage.StorageTypes.Internal)
            {
                SourceMultimediaStoragePathVisible = false;
            }
            else if (storageInfo.StorageType == MultimediaStorage.StorageTypes.External)
            {
                SourceMultimediaStoragePathVisible = true;
                SourceMultimediaStoragePath = storageInfo.Path;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The helper is disposed only on an explicit Dispose, not from a finalizer path.
            if (disposing && _isiman5Import != null)
            {
                _isiman5Import.Dispose();
            }
        }
    }
}
