/*
 * Runs the import dialog. The user picks a source file, which is opened by the child view model
 * that matches its extension, and the import then runs through that child. Setting SourceDatabase
 * triggers OpenDatabase through this object's own PropertyChanged handler. A ".sdf" file goes to
 * the lite database child and a ".db" file to the native one, and the chosen child becomes
 * DatabaseVM. IsValid is copied from the active child, and CanImport needs both an opened database
 * and IsValid. Import runs the child's import on a worker thread behind a progress dialog, shows
 * either the log or a success note, and closes with the imported projects as the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.Data.Databases;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.App.Model.Dto;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    public class ImportViewModel : DialogViewModelBase
    {
        readonly ImportIsiliteDatabaseViewModel _isiliteVM;
        readonly ImportIsiman5ViewModel _isiman5VM;

        string _sourceDatabase;
        bool _databaseOpened;
        /// <summary>
        /// The child that holds the opened source. It is assigned only in OpenDatabase.
        /// </summary>
        IDatabaseImportViewModel _databaseVM;

        public ImportViewModel(IDatabase database) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("ImportTitle", true);

            _isiliteVM = new ImportIsiliteDatabaseViewModel(database, this);
            // Both children are subscribed from the start. DatabaseVMPropertyChanged filters by
            // sender, so only the active child counts.
            _isiliteVM.PropertyChanged += DatabaseVMPropertyChanged;

            _isiman5VM = new ImportIsiman5ViewModel(database, this);
            _isiman5VM.PropertyChanged += DatabaseVMPropertyChanged;

            // Changing SourceDatabase reopens the file. Changing IsValid raises CanImport, because
            // CanImport is computed from it.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(this.SourceDatabase))
                {
                    OpenDatabase();
                }
                else if (e.PropertyName == nameof(this.IsValid))
                {
                    OnPropertyChanged(nameof(this.CanImport));
                }
            };
        }

        public string SourceDatabase
        {
            get => _sourceDatabase;
            set
            {
                if (string.Equals(_sourceDatabase, value, StringComparison.Ordinal))
                    return;

                _sourceDatabase = value;
                OnPropertyChanged(nameof(SourceDatabase));
            }
        }

        public bool DatabaseOpened
        {
            get => _databaseOpened;
            set
            {
                if (_databaseOpened == value)
                    return;

                _databaseOpened = value;
                // CanImport depends on this flag, so its change is announced as well.
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(DatabaseOpened));
            }
        }

        public IDatabaseImportViewModel DatabaseVM
        {
            get => _databaseVM;
            set 
            { 
                if (object.Equals(_databaseVM, value))
                    return;

                _databaseVM = value;
                if (value != null)
                    this.IsValid = value.IsValid;
                OnPropertyChanged(nameof(DatabaseVM));
            }
        }

        public void BrowseSource()
        {
            // The filter offers only the two extensions that OpenDatabase handles. Picking the
            // same path again does not change SourceDatabase, so the file is not reopened.
            OpenFileDialog openFD = new OpenFileDialog
            {
                Filter = LocalizationHelper.GetLocalized("ImportDatabases", true) + "|*.sdf;*.db",
                CheckFileExists = true
            };
            var res = openFD.ShowDialog();
            if (res.HasValue && res.Value)
            {
                this.SourceDatabase = openFD.FileName;
            }
        }

        /// <summary>
        /// Ignored unless CanImport is true. Any exception is logged and shown, and the dialog
        /// stays open.
        /// </summary>
        public async void Import()
        {
            if (CanImport)
            {
                try
                {
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData", true));
                    pd.Width = 500;

                    string importLog = null;
                    List<ProjectDto> importedProjects = null;

                    // The child's import runs off the UI thread. Its results are copied into
                    // locals and read only after the await.
                    try
                    {
                        await Task.Run(async () =>
                        {
                            var res = await this.DatabaseVM.Import(pd.ProgressReporter);
                            importLog = res.importLog;
                            importedProjects = res.importedProjects;
                        });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    // A non-empty log is shown as a warning instead of the success note. The
                    // dialog closes in either case.
                    if (!string.IsNullOrEmpty(importLog))
                    {
                        await this.ShowMessageDialog(LocalizationHelper.GetLocalized("ImportLog", true), importLog, MessageDialogButtons.Ok, MessageDialogIcons.Warning);
                    }
                    else
                    {
                        await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull", true));
                    }

                    Controller.CloseDialog(new DialogResult { Data = importedProjects });
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanImport { get => this.DatabaseOpened && this.IsValid; }


        async void OpenDatabase()
        {
            // Cleared first, so CanImport is false while a file is opening. It stays false for a
            // missing file or an unmatched extension.
            DatabaseOpened = false;

            // An empty path or a missing file opens nothing and shows no error.
            if (!string.IsNullOrEmpty(this.SourceDatabase) && File.Exists(SourceDatabase))
            {
                try
                {
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.DatabaseOpening", true));

                    try
                    {
                    await Task.Run(() =>
                    {
                        // The extension is lowercased, so a file ending in ".SDF" still matches.
                        string ext = System.IO.Path.GetExtension(SourceDatabase).ToLower();

                        if (ext == ".sdf")
                        {
                            _isiliteVM.OpenDatabase(SourceDatabase);
                            this.DatabaseVM = _isiliteVM;
                            DatabaseOpened = true;
                        }
                        else if (ext == ".db")
                        {
                            _isiman5VM.OpenDatabase(SourceDatabase);
                            this.DatabaseVM = _isiman5VM;
                            DatabaseOpened = true;
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                    // Clearing SourceDatabase fires OpenDatabase again. With an empty path, that
                    // call only resets DatabaseOpened.
                    SourceDatabase = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Both children are disposed, whichever one was used.
                _isiliteVM.Dispose();
                _isiman5VM.Dispose();
            }
        }

        void DatabaseVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the active child's IsValid changes are copied into this dialog.
            if (e.PropertyName == nameof(this.IsValid) && DatabaseVM == sender)
            {
                this.IsValid = DatabaseVM.IsValid;
            }
        }
    }
}
