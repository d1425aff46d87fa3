/*
 * Lists the files attached to one parent record, chosen by an attachment type and a parent guid,
 * and keeps an info panel (name, extension, comments, size, resolution) in step with the single
 * selected attachment. File paths from the open dialog, the camera, the audio recorder or a drop
 * all go through AddFiles, which builds a typed model, writes the file into the multimedia store,
 * inserts the model, saves the repository once, and then rebuilds the sorted Attachments
 * collection. Open, Print, Export and Copy work on exactly one selected attachment, while Delete
 * works on every selected one. Each of these first calls CheckMediaStorage and runs its slow work
 * in Task.Run behind a progress dialog. The constructor wires up the rest: a change of
 * SelectedAttachment reloads the info fields, and changes to the SelectedAttachments list update
 * the count that enables or disables the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FastReport;
using Microsoft.Win32;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Reports;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using static iSiMAN5.Data.Models.Attachment;
using DataFormats = System.Windows.DataFormats;
using File = System.IO.File;

namespace iSiMAN5.ViewModels.Global
{
    /// <summary>
    /// Error, info, delete and progress dialogs are mostly shown through Parent, so Parent must be
    /// set before any command runs; the constructor sets it first.
    /// </summary>
    internal class AttachmentsViewModel : ViewModelBase, iSiMAN5.ViewModels.Interfaces.IChild<ViewModelBase>
    {
        /// <summary>
        /// Decides which Attachment subclass is created and queried; any value other than Level,
        /// InventoryItem, Work or WorkOrder falls through to ProjectAttachment in both switches.
        /// </summary>
        private readonly AttachmentTypes _attachmentType;
        /// <summary>
        /// Written into the foreign key of each new model and used as the filter when loading, so
        /// files added here show up again on the next load.
        /// </summary>
        private readonly Guid _parentEntityGuid;
        /// <summary>
        /// Used for the sort after a load and for the sort after an add, so both orders match; the
        /// key is FullName, not Name.
        /// </summary>
        private readonly NaturalComparer<AttachmentDto> _attachmentComparer = new(x => x.FullName);

        #region Properties

        private ViewModelBase parent;

        /// <summary>
        /// Only the constructor sets this, through the private setter.
        /// </summary>
        public ViewModelBase Parent
        {
            get => this.parent;
            private set
            {
                if (Equals(this.parent, value)) return;
                this.parent = value;
                OnPropertyChanged(nameof(this.Parent));
            }
        }

        public ProjectDto Project { get; }

        private bool infoOpened;

        public bool InfoOpened
        {
            get => this.infoOpened;
            set
            {
                if (this.infoOpened == value)
                    return;

                this.infoOpened = value;
                OnPropertyChanged(nameof(this.InfoOpened));
            }
        }

        private ObservableCollection<AttachmentDto> attachments = [];

        public ObservableCollection<AttachmentDto> Attachments
        {
            get => this.attachments;
            set
            {
                if (Equals(this.Attachments, value))
                    return;

                this.attachments = value;
                OnPropertyChanged(nameof(this.Attachments));
            }
        }

        private AttachmentDto selectedAttachment;

        /// <summary>
        /// Raises InfoChanged and the Can* flags before its own notification, and the constructor's
        /// handler reacts to that last notification by reloading the info fields. When InfoChanged
        /// is first raised, it compares the new attachment with the previous info values; the info
        /// field setters raise it again once the new values are loaded.
        /// </summary>
        public AttachmentDto SelectedAttachment
        {
            get => this.selectedAttachment;
            set
            {
                if (Equals(this.selectedAttachment, value))
                    return;

                this.selectedAttachment = value;
                OnPropertyChanged(nameof(this.InfoChanged));
                OnPropertyChanged(nameof(this.CanSaveInfo));
                OnPropertyChanged(nameof(this.CanOpen));
                OnPropertyChanged(nameof(this.CanPrint));
                OnPropertyChanged(nameof(this.CanExport));
                OnPropertyChanged(nameof(this.CanCopyToClipboard));
                OnPropertyChanged(nameof(this.SelectedAttachment));
            }
        }

        /// <summary>
        /// Holds the multiselect list as plain objects; Delete casts each one to AttachmentDto. The
        /// constructor subscribes to changes of the collection created here to keep
        /// SelectedAttachmentsCount in step.
        /// </summary>
        private ObservableCollection<object> selectedAttachments = [];

        public ObservableCollection<object> SelectedAttachments
        {
            get => this.selectedAttachments;
            set
            {
                if (Equals(this.SelectedAttachments, value))
                    return;

                this.selectedAttachments = value;
                OnPropertyChanged(nameof(this.SelectedAttachments));
            }
        }

        private int selectedAttachmentsCount;
        
        /// <summary>
        /// Gates the commands: Open, Print, Export and Copy need exactly 1, Delete needs more than
        /// 0, so with two rows selected only Delete stays enabled.
        /// </summary>
        public int SelectedAttachmentsCount
        {
            get => this.selectedAttachmentsCount;
            private set
            {
                if (this.selectedAttachmentsCount == value)
                    return;

                this.selectedAttachmentsCount = value;
                OnPropertyChanged(nameof(this.CanOpen));
                OnPropertyChanged(nameof(this.CanPrint));
                OnPropertyChanged(nameof(this.CanExport));
                OnPropertyChanged(nameof(this.CanCopyToClipboard));
                OnPropertyChanged(nameof(this.CanDelete));
                OnPropertyChanged(nameof(this.SelectedAttachmentsCount));
            }
        }

        private bool selectedAttachmentLoading;

        /// <summary>
        /// True only while LoadSelectedAttachmentData runs, which happens synchronously from the
        /// SelectedAttachment notification.
        /// </summary>
        public bool SelectedAttachmentLoading
        {
            get => this.selectedAttachmentLoading;
            private set
            {
                if (this.selectedAttachmentLoading == value) 
                    return;

                this.selectedAttachmentLoading = value;
                OnPropertyChanged(nameof(this.SelectedAttachmentLoading));
            }
        }

        private bool isDragging;

        /// <summary>
        /// Set by DragEnter only when the data carries a file drop list; cleared by Drop or
        /// DragLeave. Drop ignores any drop that did not start with this flag set.
        /// </summary>
        public bool IsDragging
        {
            get => this.isDragging;
            private set
            {
                if (this.isDragging == value) 
                    return;

                this.isDragging = value;
                OnPropertyChanged(nameof(this.IsDragging));
            }
        }

        #endregion Properties

        #region Info properties

        private string infoFileName;

        /// <summary>
        /// Raises InfoChanged and CanSaveInfo on every distinct value, so the save button follows
        /// the text as it is typed.
        /// </summary>
        [RequiredLocalized]
        public string InfoFileName
        {
            get => this.infoFileName;
            set
            {
                if (string.Equals(this.infoFileName, value, StringComparison.Ordinal))
                    return;

                this.infoFileName = value;
                OnPropertyChanged(nameof(this.InfoChanged));
                OnPropertyChanged(nameof(this.CanSaveInfo));
                OnPropertyChanged(nameof(this.InfoFileName));
            }
        }

        private string infoExtension;

        public string InfoExtension
        {
            get => this.infoExtension;
            private set
            {
                if (string.Equals(this.infoExtension, value, StringComparison.Ordinal))
                    return;

                this.infoExtension = value;
                OnPropertyChanged(nameof(this.InfoExtension));
            }
        }
        
        private string infoComments;

        public string InfoComments
        {
            get => this.infoComments;
            set
            {
                if (string.Equals(this.infoComments, value, StringComparison.Ordinal))
                    return;

                this.infoComments = value;
                OnPropertyChanged(nameof(this.InfoChanged));
                OnPropertyChanged(nameof(this.CanSaveInfo));
                OnPropertyChanged(nameof(this.InfoComments));
            }
        }
        
        /// <summary>
        /// Has a side effect: an empty comment is stored back as null, so an attachment with null
        /// Comments and a cleared comment box counts as unchanged. The nested setter raises
        /// InfoChanged again, but the next read finds null already and returns early. Because
        /// &amp;&amp; binds tighter than ||, a changed name counts only if it is non-empty.
        /// Example: name cleared to "" and comments unchanged gives false, so a blank name can
        /// never be saved.
        /// </summary>
        public bool InfoChanged
        {
            get
            {
                if (this.SelectedAttachment is { } selectedAttachment)
                {
                    if (string.IsNullOrEmpty(this.InfoComments))
                        this.InfoComments = null;
                    return !string.IsNullOrEmpty(this.InfoFileName) && selectedAttachment.Name != this.InfoFileName ||
                           selectedAttachment.Comments != this.InfoComments;
                }

                return false;
            }
        }

        private string infoResolution;

        public string InfoResolution
        {
            get => this.infoResolution;
            private set
            {
                if (string.Equals(this.infoResolution, value, StringComparison.Ordinal))
                    return;

                this.infoResolution = value;
                OnPropertyChanged(nameof(this.InfoResolution));
            }
        }

        private string infoFileSize;

        public string InfoFileSize
        {
            get => this.infoFileSize;
            private set
            {
                if (string.Equals(this.infoFileSize, value, StringComparison.Ordinal))
                    return;

                this.infoFileSize = value;
                OnPropertyChanged(nameof(this.InfoFileSize));
            }
        }

        #endregion Info properties

        /// <summary>
        /// The Parent, Project, type and guid values must all be set before the handlers are
        /// attached, because the handlers and commands read them.
        /// </summary>
        public AttachmentsViewModel(ViewModelBase parent, AttachmentTypes attachmentType, Guid parentEntityGuid, ProjectDto project, IDatabase database) :
            base(database)
        {
            this.Parent = parent;
            this.Project = project;
            this._attachmentType = attachmentType;
            this._parentEntityGuid = parentEntityGuid;

            #region PropertyChanged

            // One handler serves the whole view model: it reacts to this object's own property
            // notifications instead of putting the logic in each setter.
            this.PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(SelectedAttachment):
                        this.LoadSelectedAttachmentData();
                        break;
                    // Any change of IsValid to false is switched straight back to true, so this
                    // view model always reports itself valid, whatever the RequiredLocalized check
                    // on InfoFileName found.
                    case nameof(this.IsValid):
                        if (!this.IsValid)
                            this.IsValid = true;
                        break;
                }
            };

            #endregion PropertyChanged

            #region SelectedAttachments

            // Copies the count on every add, remove or clear, so SelectedAttachmentsCount raises
            // the Can* notifications when the view changes the selection.
            this.SelectedAttachments.CollectionChanged += (o, e) => { this.SelectedAttachmentsCount = this.SelectedAttachments.Count; };

            #endregion SelectedAttachments
        }

        /// <summary>
        /// Only passes the call on to the base validation.
        /// </summary>
        public override bool Validate(string propertyName)
        {
            return base.Validate(propertyName);
        }

        #region Commands

        #region Add

        /// <summary>
        /// ValidateNames is false, so the dialog does not check the typed names itself. Any path
        /// that cannot be read fails later, inside AddFiles, and is caught here.
        /// </summary>
        public async Task Add()
        {
            try
            {
                // Every command that touches stored data calls this first and stops quietly when
                // it returns false.
                if (!await this.CheckMediaStorage(Parent))
                    return;

                OpenFileDialog openFileDialog = new()
                {
                    Multiselect = true,
                    ValidateNames = false
                };

                if (openFileDialog.ShowDialog() is true)
                    await AddFiles([.. openFileDialog.FileNames]);
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }
        
        #endregion Add

        #region Camera

        /// <summary>
        /// The camera view model is disposed when the method ends. CapturedFile stays null when
        /// nothing was taken, and then nothing is added.
        /// </summary>
        public async Task Camera()
        {
            try
            {
                if (!await this.CheckMediaStorage(Parent))
                    return;

                using InventoryItem.Detail.Multimedia.CameraManagerViewModel vm = new();
                await vm.ShowDialogWindow();
                if (vm.CapturedFile is not null)
                    await AddFiles([vm.CapturedFile]);
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        #endregion Camera

        /// <summary>
        /// Same flow as Camera, but the recorder is shown as a dialog through Parent instead of in
        /// a window of its own.
        /// </summary>
        public async Task Audio()
        {
            try
            {
                if (!await this.CheckMediaStorage(Parent))
                    return;

                using InventoryItem.Detail.Multimedia.AudioManagerViewModel vm = new();
                await this.Parent.ShowDialog(vm);
                if (vm.CapturedFile is not null)
                    await AddFiles([vm.CapturedFile]);
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        #region Open

        /// <summary>
        /// Copies the stored data into a temporary file and hands that path to Process.Start. On
        /// .NET Framework this uses the shell, so the file opens in the program registered for its
        /// extension.
        /// </summary>
        public async Task Open()
        {
            try
            {
                if (this.CanOpen && 
                    await this.CheckMediaStorage(Parent))
                {
                    string fileName = await this.SaveToTemp(this.SelectedAttachment);
                    // SaveToTemp can return null or a path that was never written; both cases show
                    // the open error instead of starting a process.
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        Process.Start(fileName);
                    else
                        await this.Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileOpenError"));
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// SelectedAttachment can be non-null while more rows are selected, so the count check is
        /// needed to keep single-file actions off multiselections. DataExists excludes records
        /// whose stored data is missing.
        /// </summary>
        public bool CanOpen => this.SelectedAttachment != null && 
                               this.SelectedAttachmentsCount == 1 && 
                               this.SelectedAttachment.DataExists;

        #endregion Open

        #region Print

        /// <summary>
        /// The report is built on a worker thread. The progress dialog here comes from this view
        /// model, not from Parent.
        /// </summary>
        public async Task Print()
        {
            Report report;
            try
            {
                if (this.CanPrint && 
                    await this.CheckMediaStorage(Parent))
                {
                    ProgressDialogController pd = await this.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.Processing"));
                    report = null;
                    try
                    {
                    await Task.Run(() =>
                    {
                        // Reads the stored PDF from Database.Multimedia; a null result means no
                        // preview is shown.
                        report = this.SelectedAttachment.GetReport(Database.Multimedia, this.Project.ModelObject);
                    });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    if (report != null)
                    {
                        using PreviewViewModel pvm = new(report);
                        // The preview window is modal here. The report is disposed only after the
                        // window closes, and the preview view model is disposed when the method
                        // ends.
                        await pvm.ShowDialogWindow();
                        report.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Only attachments whose DataType is Pdf can be printed, so for any other file type the
        /// print action stays off even with a single selection.
        /// </summary>
        public bool CanPrint => this.SelectedAttachment != null && 
                                this.SelectedAttachmentsCount == 1 && 
                                this.SelectedAttachment.DataExists &&
                                this.SelectedAttachment.DataType == AttachmentDataTypes.Pdf;

        #endregion Print

        #region Export

        /// <summary>
        /// The save dialog starts with FullName, which includes the extension, as the suggested
        /// file name.
        /// </summary>
        public async Task Export()
        {
            try
            {
                if (this.CanExport && 
                    await this.CheckMediaStorage(Parent))
                {
                    SaveFileDialog dialog = new()
                    {
                        FileName = this.SelectedAttachment.FullName
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        ProgressDialogController pd = await this.Parent.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.SavingData"));
                        try
                        {
                        await Task.Run(() =>
                        {
                           // Writes straight to the path chosen by the user, on a worker thread
                           // behind a progress dialog shown through Parent.
                           this.SelectedAttachment.SaveData(dialog.FileName, Database.Multimedia, this.Project.ModelObject);
                        });
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }

                        // Whether the target file exists afterwards decides between the error and
                        // the confirmation, so a write that produces no file still gets reported.
                        if (!File.Exists(dialog.FileName))
                            await this.Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileOpenError"));
                        else
                            await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        public bool CanExport => this.SelectedAttachment != null && 
                                 this.SelectedAttachmentsCount == 1 && 
                                 this.SelectedAttachment.DataExists;

        #endregion Export

        #region CopyToClipboard

        /// <summary>
        /// Shares the temp copy step with Open and places the temp path on the clipboard as a file
        /// drop list, so pasting in a file manager copies the file.
        /// </summary>
        public async Task CopyToClipboard()
        {
            try
            {
                if (this.CanCopyToClipboard && 
                    await this.CheckMediaStorage(Parent))
                {
                    string fileName = await this.SaveToTemp(this.SelectedAttachment);
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        Clipboard.SetFileDropList([fileName]);
                    else
                        await this.Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileCopyError"));
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        public bool CanCopyToClipboard => this.SelectedAttachment != null && 
                                          this.SelectedAttachmentsCount == 1 && 
                                          this.SelectedAttachment.DataExists;

        #endregion CopyToClipboard

        #region Delete

        /// <summary>
        /// The selection is copied to a list before the confirmation, so later changes to
        /// SelectedAttachments do not change what gets deleted.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                if (this.CanDelete && 
                    await this.CheckMediaStorage(Parent))
                {
                    List<AttachmentDto> attachments = SelectedAttachments.Cast<AttachmentDto>().ToList();

                    string message;
                    // Chooses the singular message with the file name, or the count message; for
                    // example, three selected rows pass "3".
                    if (attachments.Count == 1)
                        message = LocalizationHelper.GetLocalized("FileWithName", attachments.First().FullName);
                    else
                        message = LocalizationHelper.GetLocalized("FilePlusCount", attachments.Count.ToString());

                    DialogResult dialogResult = await this.Parent.ShowDeleteDialog(message);
                    if (dialogResult.Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await this.Parent.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.Processing"));
                        // Each item removes its own data through Database.Multimedia, then a
                        // single SaveAsync commits all deletions together.
                        try
                        {
                        await Task.Run(async () =>
                        {
                            foreach (AttachmentDto item in attachments)
                                item.Delete(Database.Multimedia, this.Project.ModelObject);

                            await Repository.SaveAsync();
                        });
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }

                        // The rows leave the list only after the worker has finished; if anything
                        // throws, the list is left as it was.
                        this.Attachments.Remove(x => attachments.Contains(x));
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        public bool CanDelete => this.SelectedAttachmentsCount > 0;

        #endregion Delete

        #region SaveInfo

        /// <summary>
        /// Copies the edited name and comments into the selected DTO, maps them onto its model and
        /// saves. After that, InfoChanged compares equal values and turns false.
        /// </summary>
        public async Task SaveInfo()
        {
            try
            {
                if (this.CanSaveInfo)
                {
                    ProgressDialogController pd = await this.Parent.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.Processing"));
                    try
                    {
                    await Task.Run(async () =>
                    {
                        // Runs on a worker thread and writes to the DTO that is currently
                        // selected, so the selection must not change while the save is running.
                        this.SelectedAttachment.Name = this.InfoFileName;
                        this.SelectedAttachment.Comments = this.InfoComments;

                        this.SelectedAttachment.MapToModelObject();
                        await Repository.SaveAsync();
                    });

                    // Raising InfoChanged here also makes the bound save state re-read
                    // CanSaveInfo, which simply returns InfoChanged.
                    this.OnPropertyChanged(nameof(this.InfoChanged));
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
        }

        public bool CanSaveInfo => this.InfoChanged;

        #endregion SaveInfo

        #region DoubleClickAttachment

        /// <summary>
        /// async void because it is wired to a view event; Open catches its own exceptions, so none
        /// escape from here.
        /// </summary>
        public async void DoubleClickAttachment()
        {
            await Open();
        }

        #endregion DoubleClickAttachment

        #endregion Commands

        #region LoadAttachments

        /// <summary>
        /// Remembers the selected guid, resets the repository, loads the models with their
        /// Thumbnail included, and calls Init on each DTO on a worker thread. It then replaces
        /// Attachments with a newly sorted collection and reselects the remembered item if it is
        /// still there.
        /// </summary>
        public async Task LoadAttachments()
        {
            try
            {
                this.Loading = true;
                Guid? lastSelectedGuid = this.SelectedAttachment?.Guid;
                List<AttachmentDto> attachments = [];

                this.ResetRepository();

                await Task.Run(async () =>
                {
                    // Include(x => x.Thumbnail) loads the thumbnails in the same query instead of
                    // one query per row.
                    List<Attachment> attachmentList = await this.GetAttachmentsQuery().Include(x => x.Thumbnail).ToListAsync<Attachment>();
                    foreach (Attachment item in attachmentList)
                    {
                        AttachmentDto attachment = AttachmentDto.FromModel(item);
                        await attachment.Init(Database.Multimedia, this.Project.ModelObject);
                        attachments.Add(attachment);
                    }
                });

                attachments.Sort(this._attachmentComparer);
                this.Attachments = attachments.ToObservableCollection();
                if (lastSelectedGuid != null)
                {
                    this.SelectAttachment(lastSelectedGuid.Value);
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.Parent.ShowErrorDialog(e.Message);
            }
            finally
            {
                // Cleared in finally, so a failed load does not leave the view stuck in its
                // loading state.
                this.Loading = false;
            }
        }

        /// <summary>
        /// Selects through the SelectedAttachments collection on the UI thread and does not set
        /// SelectedAttachment directly. Returns false when the guid is not in the current list, for
        /// example after another user deleted that file.
        /// </summary>
        public bool SelectAttachment(Guid attachmentGuid)
        {
            AttachmentDto attachment = this.Attachments.FirstOrDefault(x => x.Guid == attachmentGuid);
            if (attachment is not null)
            {
                Execute.OnUIThread(() =>
                {
                    this.SelectedAttachments.Clear();
                    this.SelectedAttachments.Add(attachment);
                });

                return true;
            }

            return false;
        }

        #endregion LoadAttachments

        #region AddFiles

        /// <summary>
        /// Processes the files one by one, skipping any that FromFile turns into null. Nothing is
        /// committed until the single SaveAsync after the loop, and the list is rebuilt only when
        /// that save reports rows written.
        /// </summary>
        private async Task AddFiles(List<string> files)
        {
            ProgressDialogController pd = await Parent.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.MultimediaProcessingFiles"));

            int cnt = files.Count;
            int i = 0;
            List<AttachmentDto> newAttachments = [];
            try
            {
            await Task.Run(async () =>
            {
                foreach (string file in files)
                {
                    // Reported before each file with the count done so far; for three files the
                    // calls pass 0, 1 and 2 out of 3.
                    pd.ProgressReporter.Report(ProgressState.Create(cnt, i, 100));

                    AttachmentDto attachment = AttachmentDto.FromFile(file);
                    if (attachment is not null)
                    {
                        // The model gets empty Data and Thumbnail objects before mapping, so
                        // SaveData has objects to fill from the file and the parent Project.
                        Attachment model = this.CreateAttachmentModel();
                        model.Data = new();
                        model.Thumbnail = new();
                        attachment.MapToModelObject(model);

                        // The file contents go into the media storage before the model is
                        // inserted, and they are written before the repository save that follows
                        // the loop.
                        Database.Multimedia.SaveData(model, file, this.Project.ModelObject);
                        this.Repository.Insert(model);

                        // Mapping back copies the values the model now holds, after SaveData, onto
                        // the DTO that will be shown.
                        attachment.MapFromModelObject();

                        newAttachments.Add(attachment);
                    }

                    i++;
                }

                if (await this.Repository.SaveAsync() > 0)
                {
                    List<AttachmentDto> attachments = [.. this.Attachments];
                    foreach (AttachmentDto item in newAttachments)
                    {
                        await item.Init(Database.Multimedia, this.Project.ModelObject);
                        Execute.OnUIThread(() => attachments.Add(item));
                    }

                    // Taken before the sort, so it is the last file added and stays selected even
                    // when the sort moves it elsewhere in the list.
                    AttachmentDto lastAttachment = attachments.LastOrDefault();

                    attachments.Sort(this._attachmentComparer);
                    // The collection is replaced rather than changed in place, so the bound list
                    // is rebound through the Attachments notification.
                    this.Attachments = attachments.ToObservableCollection();

                    this.SelectedAttachment = lastAttachment;
                }
            });
            }
            finally
            {
                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Each case sets the foreign key that matches its subclass; this switch must stay in step
        /// with GetAttachmentsQuery, or new files would be stored under a parent that the query
        /// never reads.
        /// </summary>
        private Attachment CreateAttachmentModel()
        {
            Attachment attachment;
            switch (this._attachmentType)
            {
                case AttachmentTypes.Level:
                    attachment = new LevelAttachment
                    {
                        LevelGuid = this._parentEntityGuid
                    };
                    break;
                case AttachmentTypes.InventoryItem:
                    attachment = new InventoryItemAttachment
                    {
                        InventoryItemGuid = this._parentEntityGuid
                    };
                    break;
                case AttachmentTypes.Work:
                    attachment = new WorkAttachment
                    {
                        WorkGuid = this._parentEntityGuid
                    };
                    break;
                case AttachmentTypes.WorkOrder:
                    attachment = new WorkOrderAttachment
                    {
                        WorkOrderGuid = this._parentEntityGuid
                    };
                    break;
                default:
                    attachment = new ProjectAttachment
                    {
                        ProjectGuid = this._parentEntityGuid
                    };
                    break;
            }

            return attachment;
        }

        /// <summary>
        /// Each case narrows the repository to one subclass filtered by the parent guid and returns
        /// it as IQueryable&lt;Attachment&gt;, so LoadAttachments can add Include and run the query
        /// without knowing the type.
        /// </summary>
        private IQueryable<Attachment> GetAttachmentsQuery()
        {
            IQueryable<Attachment> attachments;
            switch (this._attachmentType)
            {
                case AttachmentTypes.Level:
                    attachments = this.Repository.GetQueryable<LevelAttachment>().Where(x => x.LevelGuid == this._parentEntityGuid);
                    break;
                case AttachmentTypes.InventoryItem:
                    attachments = this.Repository.GetQueryable<InventoryItemAttachment>().Where(x => x.InventoryItemGuid == this._parentEntityGuid);
                    break;
                case AttachmentTypes.Work:
                    attachments = this.Repository.GetQueryable<WorkAttachment>().Where(x => x.WorkGuid == this._parentEntityGuid);
                    break;
                case AttachmentTypes.WorkOrder:
                    attachments = this.Repository.GetQueryable<WorkOrderAttachment>().Where(x => x.WorkOrderGuid == this._parentEntityGuid);
                    break;
                default:
                    attachments = this.Repository.GetQueryable<ProjectAttachment>().Where(x => x.ProjectGuid == this._parentEntityGuid);
                    break;
            }

            return attachments;
        }
        
        #endregion AddFiles

        #region LoadSelectedAttachmentData

        /// <summary>
        /// Called synchronously from the SelectedAttachment notification. A null selection clears
        /// every info field, which also makes InfoChanged false.
        /// </summary>
        private void LoadSelectedAttachmentData()
        {
            try
            {
                this.SelectedAttachmentLoading = true;

                AttachmentDto attachment = this.SelectedAttachment;

                if (attachment is not null)
                {
                    // A missing size shows as null instead of being formatted.
                    if (attachment.FileSize.HasValue)
                        this.InfoFileSize = attachment.FileSize.Value.ToHumanReadableByteCount();
                    else
                        this.InfoFileSize = null;
                    this.InfoFileName = attachment.Name;
                    this.InfoExtension = attachment.Extension;
                    this.InfoComments = attachment.Comments;
                    this.InfoResolution = attachment.ImageResolution;
                }
                else
                {
                    this.InfoFileName = null;
                    this.InfoExtension = null;
                    this.InfoComments = null;
                    this.InfoResolution = null;
                    this.InfoFileSize = null;
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);

                // Errors are shown through the UI thread, because selection changes can come from
                // worker threads, as in AddFiles.
                Execute.OnUIThread(async () => await Parent.ShowErrorDialog(e.Message));
            }
            finally
            {
                this.SelectedAttachmentLoading = false;
            }
        }

        /// <summary>
        /// The progress dialog wraps only the copy to a temporary file. The result is whatever
        /// LoadDataToTemp returns, possibly null, and callers check it before use.
        /// </summary>
        private async Task<string> SaveToTemp(AttachmentDto attachment)
        {
            string fileName = null;
            ProgressDialogController pd = await Parent.ShowProgressDialog(title: LocalizationHelper.GetLocalized("Messages.MultimediaPreparingFile"));

            try
            {
            await Task.Run(() =>
            {
                fileName = attachment.LoadDataToTemp(Database.Multimedia, this.Project.ModelObject);
            });
            }
            finally
            {
                pd.CloseDialog();
            }

            return fileName;
        }

        #endregion LoadSelectedAttachmentData

        #region Drag&Drop

        /// <summary>
        /// async void because it is bound to a view event, so every exception from storage or
        /// AddFiles is caught here. The flag is cleared and the event marked handled before any
        /// work starts.
        /// </summary>
        public async void Drop(DragEventArgs e)
        {
            if (this.IsDragging)
            {
                this.IsDragging = false;

                e.Handled = true;

                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // The file drop format carries a string array of full paths, which is copied
                    // into the list that AddFiles takes.
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                    try
                    {
                        if (await this.CheckMediaStorage(Parent))
                            await this.AddFiles([.. files]);
                    }
                    catch (Exception e1)
                    {
                        this.Log.Error(e1);

                        await Parent.ShowErrorDialog(e1.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to file drops and only once per drag, so other data and repeated enter
        /// events leave the flag and the event as they are.
        /// </summary>
        public void DragEnter(DragEventArgs e)
        {
            if (!this.IsDragging && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                this.IsDragging = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the drag state shown by the view when the pointer leaves without dropping.
        /// </summary>
        public void DragLeave(DragEventArgs e)
        {
            if (this.IsDragging)
            {
                this.IsDragging = false;
                e.Handled = true;
            }
        }

        #endregion Drag&Drop
    }
}
