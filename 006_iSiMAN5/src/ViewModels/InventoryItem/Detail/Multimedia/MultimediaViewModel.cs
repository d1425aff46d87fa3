/*
 * Drives the attachments screen of one inventory item: it loads the item's attachments from the
 * repository, sorts them in natural name order, picks an attachment to select, and builds a
 * preview that fits the selected attachment's data type. Toolbar commands and drag-and-drop run
 * through CheckMediaStorage, show a progress dialog, do storage and repository work on a
 * background task, and then refresh the shared preview control and the inventory item list of the
 * parent project detail. Changing the selected attachment triggers a new preview load and a
 * counter update. The Can* properties are recalculated whenever the loaded item, the selected
 * attachment or the selection count changes. Image edits come back through the image preview's
 * Saving event and are written into the stored attachment.
 */
#pragma warning disable CA1416

using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using static iSiMAN5.App.Settings;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Reports;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview;
using iSiMAN5.ViewModels.Project.Detail;
using log4net;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using Syncfusion.Presentation;
using Syncfusion.UI.Xaml.ImageEditor;
using static iSiMAN5.Data.Models.Attachment;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia
{
    internal class MultimediaViewModel : InventoryItemViewBase
    {
        #region Private fields

        /// <summary>
        /// Sorts attachments by FullName in natural order, so that "img2" comes before "img10".
        /// Every list built here is sorted with it before it is published as Attachments.
        /// </summary>
        private readonly NaturalComparer<AttachmentDto> _attachmentComparer = new(x => x.FullName);
        /// <summary>
        /// The Word, Excel, PDF and media previews are created once and reused for every selected
        /// attachment. They are only disposed in Dispose, whereas image previews are created fresh
        /// for each selection.
        /// </summary>
        private WordPreviewViewModel _wordPreview = new();
        private ExcelPreviewViewModel _excelPreview = new();
        private PdfPreviewViewModel _pdfPreview = new();
        private MultimediaPlayerViewModel _multimediaPreview = new();

        #endregion
        
        #region Public properties
        
        public override InventoryItemViewType ViewType => InventoryItemViewType.Multimedia;

        /// <summary>
        /// Reaches the project detail through two Parent hops. Previous, Next, Delete and AddFiles
        /// use the same chain to reach the inventory item list and the shared multimedia preview
        /// control.
        /// </summary>
        public ProjectDetailViewModel ProjectDetail => Parent.Parent;

        public ProjectDto Project => ProjectDetail.Project;

        public System.Collections.Generic.List<LevelDto> LevelsToDisplay => ProjectDetail.LevelsToDisplay;

        private string _counter;

        /// <summary>
        /// Text shown for the position of the first selected inventory item among the loaded ones,
        /// for example "3 / 10". LoadInventoryItem sets it to null when no items are loaded.
        /// </summary>
        public string Counter
        {
            get => _counter;
            private set
            {
                if (string.Equals(_counter, value, StringComparison.Ordinal))
                    return;
                _counter = value;
                OnPropertyChanged();
            }
        }

        private InventoryItemDto _loadedInventoryItem;

        /// <summary>
        /// Loaded inventory item.
        /// </summary>

        public InventoryItemDto LoadedInventoryItem
        {
            get => _loadedInventoryItem;
            // Besides its own change, this setter re-raises every command availability flag that
            // depends on an item being loaded, so toolbar buttons and drop support follow the
            // loaded item.
            private set
            {
                if (Equals(_loadedInventoryItem, value))
                    return;
                _loadedInventoryItem = value;
                OnPropertyChanged(nameof(AllowDrop));
                OnPropertyChanged(nameof(CanAdd));
                OnPropertyChanged(nameof(CanCamera));
                OnPropertyChanged(nameof(CanAudio));
                OnPropertyChanged(nameof(CanOpen));
                OnPropertyChanged(nameof(CanPrint));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged();
            }
        }

        private bool _infoOpened;

        /// <summary>
        /// Info sidebox opened.
        /// </summary>
        
        public bool InfoOpened
        {
            get => _infoOpened;
            set
            {
                if (_infoOpened == value)
                    return;
                _infoOpened = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The view binds to this collection. Loading and adding replace the whole instance rather
        /// than editing it in place. The constructor's PropertyChanged handler subscribes to each
        /// new instance, so that adds and removes (for example in Delete) update the counter.
        /// </summary>
        private ObservableCollection<AttachmentDto> _attachments = new();

        /// <summary>
        /// Attachments of the inventory item.
        /// </summary>

        public ObservableCollection<AttachmentDto> Attachments
        {
            get => _attachments;
            set
            {
                if (Equals(Attachments, value))
                    return;
                _attachments = value;
                OnPropertyChanged();
            }
        }

        private AttachmentDto _selectedAttachment;

        /// <summary>
        /// Selected attachment in the preview list.
        /// </summary>
        
        public AttachmentDto SelectedAttachment
        {
            get => _selectedAttachment;
            // Raising InfoChanged and the single-item command flags here keeps the info panel and
            // toolbar in step with the selection. The constructor's handler reacts to the
            // PropertyChanged for this property by starting LoadSelectedAttachmentData and
            // updating the counter.
            set
            {
                if (Equals(_selectedAttachment, value))
                    return;
                _selectedAttachment = value;
                OnPropertyChanged(nameof(InfoChanged));
                OnPropertyChanged(nameof(CanSaveInfo));
                OnPropertyChanged(nameof(CanOpen));
                OnPropertyChanged(nameof(CanPrint));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the multi-selection of the preview list as plain objects. Delete casts every entry
        /// to AttachmentDto, so only attachments may be put in it. The constructor mirrors its
        /// count into SelectedAttachmentsCount.
        /// </summary>
        private ObservableCollection<object> _selectedAttachments = new();

        /// <summary>
        /// Selected attachments from the preview list.
        /// </summary>

        public ObservableCollection<object> SelectedAttachments
        {
            get => _selectedAttachments;
            set
            {
                if (Equals(SelectedAttachments, value))
                    return;
                _selectedAttachments = value;
                OnPropertyChanged();
            }
        }

        private int _selectedAttachmentsCount;

        /// <summary>
        /// Selected attachments count from the preview list.
        /// </summary>
        
        public int SelectedAttachmentsCount
        {
            get => _selectedAttachmentsCount;
            // Open, Print, Export and Copy all require exactly one selected attachment, and Delete
            // requires at least one. A change in the count therefore re-raises all of them.
            private set
            {
                if (_selectedAttachmentsCount == value)
                    return;
                _selectedAttachmentsCount = value;
                OnPropertyChanged(nameof(CanOpen));
                OnPropertyChanged(nameof(CanPrint));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged();
            }
        }

        private string _attachmentsCounter;

        /// <summary>
        /// Attachments counter.
        /// </summary>
        
        public string AttachmentsCounter
        {
            get => _attachmentsCounter;
            private set
            {
                if (string.Equals(_attachmentsCounter, value, StringComparison.Ordinal))
                    return;
                _attachmentsCounter = value;
                OnPropertyChanged();
            }
        }

        private bool _selectedAttachmentLoading;

        /// <summary>
        /// Selected attachment loading.
        /// </summary>
        
        public bool SelectedAttachmentLoading
        {
            get => _selectedAttachmentLoading;
            private set
            {
                if (_selectedAttachmentLoading == value)
                    return;
                _selectedAttachmentLoading = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Input files can be dropped.
        /// </summary>
        
        public bool AllowDrop => LoadedInventoryItem != null;

        private bool _isDragging;
        
        /// <summary>
        /// True while files are dragged over the view.
        /// </summary>
        
        public bool IsDragging
        {
            get => _isDragging;
            private set
            {
                if (_isDragging == value)
                    return;
                _isDragging = value;
                OnPropertyChanged();
            }
        }

        Guid? _selectAfterLoading;

        /// <summary>
        /// Attachment guid which is selected after loading.
        /// </summary>

        public Guid? SelectAfterLoading
        {
            get => _selectAfterLoading;
            set
            {
                if (Equals(SelectAfterLoading, value))
                    return;
                _selectAfterLoading = value;
                OnPropertyChanged(nameof(SelectAfterLoading));
            }
        }

        private IAttachmentPreview _previewControl;

        /// <summary>
        /// Selected attachment preview control.
        /// </summary>
        
        public IAttachmentPreview PreviewControl
        {
            get => _previewControl;
            set
            {
                if (Equals(_previewControl, value))
                    return;
                _previewControl = value;
                OnPropertyChanged();
            }
        }

        private bool _previewNotSupported;

        /// <summary>
        /// Selected attachment preview control not supported.
        /// </summary>
        
        public bool PreviewNotSupported
        {
            get => _previewNotSupported;
            set
            {
                if (_previewNotSupported == value)
                    return;
                _previewNotSupported = value;
                OnPropertyChanged();
            }
        }

        private string _infoFileName;

        /// <summary>
        /// Selected attachment file name.
        /// </summary>
        
        [RequiredLocalized]
        public string InfoFileName
        {
            get => _infoFileName;
            set
            {
                if (string.Equals(_infoFileName, value, StringComparison.Ordinal))
                    return;
                _infoFileName = value;
                OnPropertyChanged(nameof(InfoChanged));
                OnPropertyChanged(nameof(CanSaveInfo));
                OnPropertyChanged();
            }
        }

        private string _infoExtension;

        /// <summary>
        /// Selected attachment extension.
        /// </summary>
        
        public string InfoExtension
        {
            get => _infoExtension;
            private set
            {
                if (string.Equals(_infoExtension, value, StringComparison.Ordinal))
                    return;
                _infoExtension = value;
                OnPropertyChanged();
            }
        }

        private string _infoComments;

        /// <summary>
        /// Selected attachment comments.
        /// </summary>
        
        public string InfoComments
        {
            get => _infoComments;
            // Editable copy of the selected attachment's comments. SaveInfo writes it back. An
            // empty string is turned into null by the InfoChanged getter.
            set
            {
                if (string.Equals(_infoComments, value, StringComparison.Ordinal))
                    return;
                _infoComments = value;
                OnPropertyChanged(nameof(InfoChanged));
                OnPropertyChanged(nameof(CanSaveInfo));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Info changed.
        /// </summary>
        
        public bool InfoChanged
        {
            // True when the edited name differs from the stored one, or the comments differ. An
            // empty or null name never counts as a change. Before comparing, the getter replaces
            // an empty InfoComments with null, so a cleared text box matches a stored null. For
            // example, stored null and edited "" gives false.
            get
            {
                if (SelectedAttachment == null)
                    return false;

                if (InfoComments != null && InfoComments.Length == 0)
                    InfoComments = null;
                return (!string.IsNullOrEmpty(InfoFileName) && SelectedAttachment.Name != InfoFileName) || SelectedAttachment.Comments != InfoComments;
            }
        }

        private string _infoResolution;

        /// <summary>
        /// Info image resolution.
        /// </summary>
        
        public string InfoResolution
        {
            get => _infoResolution;
            private set
            {
                if (string.Equals(_infoResolution, value, StringComparison.Ordinal))
                    return;
                _infoResolution = value;
                OnPropertyChanged();
            }
        }

        private string _infoFileSize;

        /// <summary>
        /// Info file size.
        /// </summary>
        
        public string InfoFileSize
        {
            get => _infoFileSize;
            private set
            {
                if (string.Equals(_infoFileSize, value, StringComparison.Ordinal))
                    return;
                _infoFileSize = value;
                OnPropertyChanged();
            }
        }

        private int _attachmentsCount;

        /// <summary>
        /// Attachments count.
        /// </summary>
        
        private int AttachmentsCount
        {
            get => _attachmentsCount;
            set
            {
                if (_attachmentsCount == value)
                    return;
                _attachmentsCount = value;
                OnPropertyChanged(nameof(CanPreviousItem));
                OnPropertyChanged(nameof(CanNextItem));
                OnPropertyChanged();
            }
        }

        private int _selectedAttachmentIndex;

        /// <summary>
        /// Index of the selected attachment in the preview list control.
        /// </summary>
        
        private int SelectedAttachmentIndex
        {
            get => _selectedAttachmentIndex;
            set
            {
                if (_selectedAttachmentIndex == value)
                    return;
                _selectedAttachmentIndex = value;
                OnPropertyChanged(nameof(CanPreviousItem));
                OnPropertyChanged(nameof(CanNextItem));
                OnPropertyChanged();
            }
        }
        
        #endregion
        
        #region Constructors

        public MultimediaViewModel(IDatabase database, InventoryItemDetailViewModel parent) : base (database, parent)
        {
            // Detached view model
            _detachedViewModel = new DetachedViewModel(this);
            _detachedViewModel.WindowClosed += DetachedWindowClosed;
            // Creates the detached window view model for this view and closes detached mode again
            // when that window is closed. The window title is localized with the project name.
            LocalizationHelper.Localize(_detachedViewModel, "MultimediaWindowTitle", "Title", Project.Name);

            // Change events
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Attachments))
                {
                    if (Attachments != null)
                        Attachments.CollectionChanged += Attachments_CollectionChanged;
                    UpdateAttachmentsCounter();
                }
                else if (e.PropertyName == nameof(SelectedAttachment))
                {
                    _ = LoadSelectedAttachmentData();
                    UpdateAttachmentsCounter();
                }
            };
            // This handler is attached to the collection instance created with the field.
            SelectedAttachments.CollectionChanged += (sender, e) => SelectedAttachmentsCount = SelectedAttachments.Count;
        }
        
        #endregion

        #region Counter Methods

        /// <summary>
        /// Previous inventory item.
        /// </summary>

        public void Previous()
        {
            // Moves the inventory item list selection one step back. The index is read before any
            // clearing, and a multi-selection is cleared first so that the index change leaves a
            // single selected item.
            if (!CanPrevious)
                return;
            var selectedIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
            if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
            Parent.Parent.InventoryItemListControl.SelectedIndex = selectedIndex - 1;
        }
        
        /// <summary>
        /// True when previous inventory item can be selected.
        /// </summary>

        public bool CanPrevious => _loadedInventoryItemCount > 0 && _firstSelectedInventoryItemIndex > 0;

        private int _firstSelectedInventoryItemIndex;
        private int _loadedInventoryItemCount;

        /// <summary>
        /// Next inventory item.
        /// </summary>

        public void Next()
        {
            if (!CanNext)
                return;
            var selectedIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
            if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
            Parent.Parent.InventoryItemListControl.SelectedIndex = selectedIndex + 1;
        }
        
        /// <summary>
        /// True when next inventory item can be selected.
        /// </summary>

        public bool CanNext => _loadedInventoryItemCount > 0 && _firstSelectedInventoryItemIndex < _loadedInventoryItemCount - 1;

        #endregion

        #region Dock Methods

        /// <summary>
        /// Change toolbar position.
        /// </summary>
        
        public void ToolbarDock()
        {
            // Toggles the stored toolbar position. Top becomes Bottom, and any other value becomes
            // Top.
            Program.Settings.MultimediaViewToolbarDock = Program.Settings.MultimediaViewToolbarDock == Dock.Top ? Dock.Bottom : Dock.Top;
        }

        #endregion

        #region Attachments Methods

        /// <summary>
        /// Previous attachment.
        /// </summary>

        public void PreviousItem()
        {
            if (!CanPreviousItem)
                return;
            
            // SelectedAttachmentIndex is one-based, so the previous attachment sits at index minus
            // 2. For example, position 3 of 7 selects Attachments[1], which is the second
            // attachment.
            SelectedAttachment = Attachments[SelectedAttachmentIndex - 2];
        }
        
        /// <summary>
        /// True when previous attachment can be selected.
        /// </summary>

        public bool CanPreviousItem => AttachmentsCount > 0 && SelectedAttachmentIndex > 1;

        /// <summary>
        /// Next attachment.
        /// </summary>

        public void NextItem()
        {
            if (!CanNextItem)
                return;
            
            // Because the position is one-based, the raw value already points at the following
            // element. For example, position 3 selects Attachments[3], which is the fourth
            // attachment.
            SelectedAttachment = Attachments[SelectedAttachmentIndex];
        }
        
        /// <summary>
        /// True when next attachment can be selected.
        /// </summary>

        public bool CanNextItem => AttachmentsCount > 0 && SelectedAttachmentIndex < AttachmentsCount;

        #endregion

        #region Toolbar Methods

        /// <summary>
        /// Add MultimediaAttachment to inventory item.
        /// </summary>

        public async Task Add()
        {
            try
            {
                // The media storage check runs only after CanAdd passes. Name validation is
                // switched off in the dialog, and every chosen file is added and inserted into the
                // visible list.
                if (CanAdd && await CheckMediaStorage(ParentWindow))
                {
                    var ofd = new OpenFileDialog { Multiselect = true, ValidateNames = false };
                    if (ofd.ShowDialog() == true)
                        await AddFiles(ofd.FileNames.ToList(), LoadedInventoryItem, ParentWindow, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when new inventory MultimediaAttachment can be added.
        /// </summary>

        public bool CanAdd => LoadedInventoryItem != null;

        /// <summary>
        /// Capture camera MultimediaAttachment and add to inventory item.
        /// </summary>

        public async Task Camera()
        {
            try
            {
                if (CanCamera)
                    await OpenCamera(LoadedInventoryItem, ParentWindow, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when camera can be opened.
        /// </summary>

        public bool CanCamera => LoadedInventoryItem != null;

        /// <summary>
        /// Capture audio MultimediaAttachment and add to inventory item.
        /// </summary>

        public async Task Audio()
        {
            try
            {
                if (CanAudio && await CheckMediaStorage(ParentWindow))
                {
                    // The recorder dialog is modal. A file is added only when the recorder reports
                    // a captured file, and the view model is disposed when the method leaves the
                    // block.
                    using var vm = new AudioManagerViewModel();
                    await ParentWindow.ShowDialog(vm);
                    if (vm.CapturedFile != null)
                        await AddFiles(new System.Collections.Generic.List<string> { vm.CapturedFile }, LoadedInventoryItem, ParentWindow, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when audio can be opened.
        /// </summary>

        public bool CanAudio => LoadedInventoryItem != null;

        /// <summary>
        /// Open selected MultimediaAttachment.
        /// </summary>
        
        public async Task Open()
        {
            try
            {
                if (CanOpen && await CheckMediaStorage(ParentWindow))
                {
                    // Opening works on a temporary copy of the stored data. Process.Start with a
                    // file path hands it to the shell's program for that file type. A missing or
                    // empty temp path shows the open error instead.
                    var tempFileName = await SaveToTemp(SelectedAttachment);
                    if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                        Process.Start(tempFileName);
                    else
                        await ParentWindow.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileOpenError", true));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when selected MultimediaAttachment can be opened.
        /// </summary>

        public bool CanOpen => LoadedInventoryItem != null && SelectedAttachment != null && SelectedAttachmentsCount == 1 && SelectedAttachment.DataExists;

        /// <summary>
        /// Print selected MultimediaAttachment.
        /// </summary>
        
        public async Task Print()
        {
            try
            {
                if (CanPrint && await CheckMediaStorage(ParentWindow))
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                    FastReport.Report report = null;
                    // The report is built on a background task while the progress dialog is shown.
                    // Only a non-null report is previewed. It is disposed after the modal preview
                    // window closes.
                    await Task.Run(() => report = SelectedAttachment.GetReport(Database.Multimedia, Project.ModelObject));
                    pd.CloseDialog();
                    if (report != null)
                    {
                        using var prvm = new PreviewViewModel(report);
                        await prvm.ShowDialogWindow();
                        report.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when selected MultimediaAttachment can be printed.
        /// </summary>

        public bool CanPrint => LoadedInventoryItem != null && 
                                SelectedAttachment != null && 
                                SelectedAttachmentsCount == 1 && 
                                SelectedAttachment.DataExists && 
                                SelectedAttachment.DataType == AttachmentDataTypes.Image;

        /// <summary>
        /// Export selected MultimediaAttachment.
        /// </summary>
        
        public async Task Export()
        {
            try
            {
                if (CanExport && await CheckMediaStorage(ParentWindow))
                {
                    // The save dialog proposes the attachment's full name. Success is judged only
                    // by whether the target file exists after SaveData has run.
                    var dialog = new SaveFileDialog
                    {
                        FileName = SelectedAttachment.FullName
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        var pd = await ParentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
                        await Task.Run(() => SelectedAttachment.SaveData(dialog.FileName, Database.Multimedia, Project.ModelObject));
                        pd.CloseDialog();
                        if (File.Exists(dialog.FileName))
                            await ParentWindow.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", new[] { dialog.FileName }));
                        else
                            await ParentWindow.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileOpenError", true));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when selected MultimediaAttachment can be exported.
        /// </summary>

        public bool CanExport => LoadedInventoryItem != null && 
                                 SelectedAttachment != null && 
                                 SelectedAttachmentsCount == 1 && 
                                 SelectedAttachment.DataExists;

        /// <summary>
        /// Copy to clipboard selected MultimediaAttachment.
        /// </summary>

        public async Task CopyToClipboard()
        {
            try
            {
                if (CanCopyToClipboard && await CheckMediaStorage(ParentWindow))
                {
                    var tempFileName = await SaveToTemp(SelectedAttachment);
                    if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                        Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { tempFileName });
                    else
                        await ParentWindow.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.MediaStorageFileCopyError", true));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when selected MultimediaAttachment can be copied to clipboard.
        /// </summary>

        public bool CanCopyToClipboard => LoadedInventoryItem != null && 
                                          SelectedAttachment != null && 
                                          SelectedAttachmentsCount == 1 && 
                                          SelectedAttachment.DataExists;

        /// <summary>
        /// Delete selected items.
        /// </summary>

        public async Task Delete()
        {
            try
            {
                if (CanDelete && await CheckMediaStorage(ParentWindow))
                {
                    // The selection is copied into a list before the confirmation and deletion, so
                    // later selection changes do not affect which attachments are removed. The
                    // prompt shows the name for one file and the count for several.
                    var attachments = SelectedAttachments.Cast<AttachmentDto>().ToList();
                    string files = attachments.Count == 1
                        ? LocalizationHelper.GetLocalized("FileWithName", new[] { attachments.First().FullName })
                        : LocalizationHelper.GetLocalized("FilePlusCount", new[] { attachments.Count.ToString() });
                    if ((await ParentWindow.ShowDeleteDialog(files)).Type == DialogResultType.Yes)
                    {
                        var pd = await ParentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                        // Each attachment's Delete runs first, then one SaveAsync commits all
                        // removals together. Only after that are the entries removed from the
                        // visible list.
                        await Task.Run(async () =>
                        {
                            foreach (var item in attachments)
                                item.Delete(Database.Multimedia, Project.ModelObject);
                            await Repository.SaveAsync();
                        });
                        pd.CloseDialog();
                        Attachments.Remove(x => attachments.Contains(x));
                        await Parent.Parent.MultimediaPreviewControl.Refresh();
                        // Whether any photo remains decides the photo flag passed for the loaded
                        // item to the inventory item list.
                        bool hasImageAttachment = Attachments.Any(x => x.DataType == AttachmentDataTypes.Image);
                        Parent.Parent.InventoryItemListControl.UpdatePhotoData(LoadedInventoryItem, hasImageAttachment, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when selected items can be deleted.
        /// </summary>

        public bool CanDelete => 
            LoadedInventoryItem != null && 
            SelectedAttachmentsCount > 0;

        /// <summary>
        /// Save file info.
        /// </summary>

        public async Task SaveInfo()
        {
            try
            {
                if (CanSaveInfo)
                {
                    var pd = await ParentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                    // Copies the edited name and comments into the attachment, maps them to its
                    // model object and saves. Afterwards InfoChanged is raised, and now compares
                    // equal, so the save command disables.
                    await Task.Run(async () =>
                    {
                        SelectedAttachment.Name = InfoFileName;
                        SelectedAttachment.Comments = InfoComments;
                        SelectedAttachment.MapToModelObject();
                        await Repository.SaveAsync();
                    });
                    OnPropertyChanged(nameof(InfoChanged));
                    pd.CloseDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
        }
        
        /// <summary>
        /// True when info can be saved.
        /// </summary>

        public bool CanSaveInfo => InfoChanged;

        #endregion

        #region Overrides

        /// <summary>
        /// Load inventory item.
        /// </summary>
        
        /// <param name="firstSelectedInventoryItem">First selected inventory item.</param>
        /// <param name="allSelectedInventoryItems">All selected inventory items.</param>
        /// <param name="index">First selected inventory item index.</param>
        /// <param name="count">Loaded inventory item count.</param>
        
        public override async Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, System.Collections.Generic.List<InventoryItemDto> allSelectedInventoryItems, int index, int count)
        {
            try
            {
                // Returns at once while the project detail suspends item loading. Because the
                // return is inside the try, the finally still sets Loading to false.
                if (Parent.Parent.InventoryItemLoadingSuspended)
                    return;
                Loading = true;
                
                // Stores the position used by CanPrevious and CanNext. The counter is one-based,
                // so index 2 of 10 loaded items displays "3 / 10".
                _firstSelectedInventoryItemIndex = index;
                _loadedInventoryItemCount = count;
                if (_loadedInventoryItemCount == 0)
                    Counter = null;
                else
                    Counter = (_firstSelectedInventoryItemIndex + 1) + " / " + _loadedInventoryItemCount;

                LoadedInventoryItem = firstSelectedInventoryItem;
                // The attachments of the first selected item are loaded only after
                // LoadedInventoryItem is set, so the command flags already reflect the new item.
                // When several items are selected, only the first one's attachments are shown.
                await LoadInventoryItemAttachments(firstSelectedInventoryItem);
                
                OnPropertyChanged(nameof(CanPrevious));
                OnPropertyChanged(nameof(CanNext));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Errors are shown through the UI thread because this method can be reached from
                // background work.
                Execute.OnUIThread(async () => await ParentWindow.ShowErrorDialog(ex.Message));
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Looks the Guid up in the current Attachments and, if found, makes it the only entry of
        /// SelectedAttachments on the UI thread. SelectedAttachment is not set here. Returns false
        /// without touching the selection when the Guid is not in the list.
        /// </summary>
        public bool SelectAttachment(Guid attachmentGuid)
        {
            var attachment = Attachments.FirstOrDefault(x => x.Guid == attachmentGuid);
            if (attachment != null)
            {
                Execute.OnUIThread(() =>
                {
                    SelectedAttachments.Clear();
                    SelectedAttachments.Add(attachment);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Open camera.
        /// </summary>
        
        /// <param name="inventoryItem">Inventory item.</param>
        /// <param name="parentWindow">Parent window.</param>
        /// <param name="updateList">True to update list.</param>

        public async Task OpenCamera(InventoryItemDto inventoryItem, WindowViewModelBase parentWindow, bool updateList = true)
        {
            // Same flow as Audio, but with the parent window and the target item passed in, so the
            // camera can add to an item other than LoadedInventoryItem. updateList controls
            // whether the visible list is refreshed.
            if (await CheckMediaStorage(parentWindow))
            {
                using var vm = new CameraManagerViewModel();
                await vm.ShowDialogWindow();
                if (vm.CapturedFile != null)
                    await AddFiles(new System.Collections.Generic.List<string> { vm.CapturedFile }, inventoryItem, parentWindow, updateList);
            }
        }

        public override async Task SwitchDetachState()
        {
            // The selection is remembered before switching between detached and docked states, and
            // is restored by Guid afterwards. No attempt is made when nothing was selected.
            var oldSelected = SelectedAttachment;
            await base.SwitchDetachState();
            if (oldSelected != null)
                SelectAttachment(oldSelected.Guid);
        }

        /// <summary>
        /// Free unmanaged resources.
        /// </summary>
        
        /// <param name="disposing">True to dispose unmanaged resources.</param>
        
        protected override void Dispose(bool disposing)
        {
            // Releases the image preview and the cached previews, and unsubscribes from the
            // detached window so it no longer calls back into this instance. Each cached preview
            // field is set to null after disposal.
            base.Dispose(disposing);
            if (disposing)
            {
                DestroyImagePreview();
                _excelPreview.Dispose();
                _excelPreview = null;
                _wordPreview.Dispose();
                _wordPreview = null;
                _pdfPreview.Dispose();
                _pdfPreview = null;
                _multimediaPreview.Dispose();
                _multimediaPreview = null;
                _detachedViewModel.WindowClosed -= DetachedWindowClosed;
                PreviewControl = null;
                Parent = null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Add files.
        /// </summary>
        
        /// <param name="files">Files.</param>
        /// <param name="inventoryItem">Inventory item.</param>
        /// <param name="parentWindow">Parent window.</param>
        /// <param name="updateList">Update attachments list.</param>

        private async Task AddFiles(System.Collections.Generic.List<string> files, InventoryItemDto inventoryItem, WindowViewModelBase parentWindow, bool updateList = true)
        {
            // Progress is reported before each file as the number of files processed so far out of
            // the total. Files for which AttachmentDto.FromFile returns null are skipped but still
            // counted.
            var pd = await parentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MultimediaProcessingFiles", true));
            try
            {
            var cnt = files.Count;
            int i = 0;
            var newAttachments = new System.Collections.Generic.List<AttachmentDto>();
            await Task.Run(async () =>
            {
                
                foreach (var file in files)
                {
                    pd.ProgressReporter.Report(ProgressState.Create(cnt, i));

                    // For each accepted file, a model row with new data and thumbnail objects is
                    // created for the item, and the file content is stored through the media
                    // storage. The row is inserted into the repository, and the DTO is refreshed
                    // from the model so it carries the stored values.
                    var attachment = AttachmentDto.FromFile(file);
                    if (attachment != null)
                    {
                        // Model
                        var modelObject = new InventoryItemAttachment
                        {
                            InventoryItemGuid = inventoryItem.Guid,
                            Data = new AttachmentData(),
                            Thumbnail = new AttachmentThumbnail()
                        };
                        attachment.MapToModelObject(modelObject);
                        Database.Multimedia.SaveData(modelObject, file, Project.ModelObject, inventoryItem.Tag);
                        Repository.Insert(modelObject);
                        attachment.MapFromModelObject();
                        newAttachments.Add(attachment);
                    }

                    i++;
                }

                // The visible list is rebuilt only when the save wrote at least one row and
                // updateList is true. Otherwise the new attachments are saved but not shown until
                // the next load.
                if (await Repository.SaveAsync() > 0&& updateList)
                {
                    var attachments = Attachments.ToList();
                    foreach (var item in newAttachments)
                    {
                        await item.Init(Database.Multimedia, Project.ModelObject);
                        Execute.OnUIThread(() => attachments.Add(item));
                    }
                    // The last element is taken before sorting, so it is the last newly added
                    // attachment. It becomes the selection once the sorted list is published.
                    var isLast = attachments.LastOrDefault();
                    attachments.Sort(_attachmentComparer);
                    Attachments = attachments.ToObservableCollection();
                    SelectedAttachment = isLast;
                }
            });
            // The shared preview control and the inventory list are updated even when nothing was
            // saved. The photo flag reflects only the newly added files.
            await Parent.Parent.MultimediaPreviewControl.Refresh();
            bool hasImageAttachment = newAttachments.Any(x => x.DataType == AttachmentDataTypes.Image);
            Parent.Parent.InventoryItemListControl.UpdatePhotoData(inventoryItem, hasImageAttachment, true);
            }
            finally
            {
                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Load inventory item attachments.
        /// </summary>
        
        /// <param name="inventoryItem">Inventory item.</param>

        private async Task LoadInventoryItemAttachments(InventoryItemDto inventoryItem)
        {
            // The current selection's Guid is kept so the same attachment can be reselected after
            // reloading. The repository is reset before querying, and a null item simply yields an
            // empty list.
            var lastSelectedAttachmentGuid = SelectedAttachment?.Guid;
            var attachments = new System.Collections.Generic.List<AttachmentDto>();
            if (inventoryItem != null)
            {
                ResetRepository();
                await Task.Run(async () =>
                {
                    // Loads the item's attachment rows with their thumbnails eagerly included.
                    // Each DTO is initialised against the media storage before it joins the list.
                    var inventoryItemAttachments = await Repository.GetQueryable<InventoryItemAttachment>()
                        .Where(x => x.InventoryItemGuid == inventoryItem.Guid)
                        .Include(x => x.Thumbnail)
                        .ToListAsync();
                    foreach (var modelObject in inventoryItemAttachments)
                    {
                        var attachment = AttachmentDto.FromModel(modelObject);
                        await attachment.Init(Database.Multimedia, Project.ModelObject);
                        attachments.Add(attachment);
                    }
                });
            }
            attachments.Sort(_attachmentComparer);
            Attachments = attachments.ToObservableCollection();

            // Selection priority is: the one-shot SelectAfterLoading Guid, then the previously
            // selected Guid, then the first Photo attachment. If none of these matches, nothing is
            // selected.
            bool found = false;
            if (SelectAfterLoading.HasValue)
            {
                found = SelectAttachment(SelectAfterLoading.Value);
                SelectAfterLoading = null;
            }
            else if (lastSelectedAttachmentGuid.HasValue)
            {
                found = SelectAttachment(lastSelectedAttachmentGuid.Value);
            }

            if (!found)
            {
                var selectedImageAttachment = Attachments.FirstOrDefault(x => x.DataType == AttachmentDataTypes.Image);
                if (selectedImageAttachment != null)
                    SelectAttachment(selectedImageAttachment.Guid);
            }
        }

        /// <summary>
        /// Update attachments counter.
        /// </summary>

        private void UpdateAttachmentsCounter()
        {
            // Refreshes the count, the one-based position and the "position / count" text. For
            // example, the 3rd of 7 gives "3 / 7", and no selection gives "0 / 7". An empty or
            // null list clears all three.
            if (Attachments != null && Attachments.Count > 0)
            {
                AttachmentsCount = Attachments.Count;
                if (SelectedAttachment != null)
                    SelectedAttachmentIndex = Attachments.IndexOf(SelectedAttachment) + 1;
                else
                    SelectedAttachmentIndex = 0;
                AttachmentsCounter = SelectedAttachmentIndex + " / " + AttachmentsCount;
            }
            else
            {
                AttachmentsCounter = null;
                AttachmentsCount = 0;
                SelectedAttachmentIndex = 0;
            }
        }

        /// <summary>
        /// Load selected attachment data.
        /// </summary>

        private async Task LoadSelectedAttachmentData()
        {
            try
            {
                SelectedAttachmentLoading = true;
                // The selection is captured once, so the info fields below describe the attachment
                // that this load started with. The previous image preview is disposed before the
                // preview is cleared.
                var attachment = SelectedAttachment;
                DestroyImagePreview();
                PreviewNotSupported = false;
                PreviewControl = null;
                if (attachment != null)
                {
                    if (attachment.DataType == AttachmentDataTypes.Image)
                    {
                        // Photos get a new image preview built from the loaded image. Its Saving
                        // event routes edits back through ImagePreview_Saving.
                        await Task.Run(() => attachment.LoadData(Database.Multimedia, Project.ModelObject));
                        if (attachment != SelectedAttachment)
                            return;
                        var imagePreviewViewModel = new ImagePreviewViewModel { ImageSource = attachment.AttachmentImage };
                        imagePreviewViewModel.Saving += ImagePreview_Saving;
                        PreviewControl = imagePreviewViewModel;
                    }
                    else if (attachment.DataType == AttachmentDataTypes.Pdf)
                    {
                        // PDFs are written to a temporary file and shown in the cached PDF
                        // preview. Audio and video follow the same pattern with the media player.
                        await Task.Run(() =>
                        {
                            var tempFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject);
                            if (tempFileName != null && attachment == SelectedAttachment)
                            {
                                _pdfPreview.PdfPath = tempFileName;
                                PreviewControl = _pdfPreview;
                            }
                        });
                    }
                    else if (attachment.DataType == AttachmentDataTypes.Word)
                    {
                        await Task.Run(() =>
                        {
                            var tempFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject);
                            if (tempFileName != null && attachment == SelectedAttachment)
                            {
                                // Documents are opened from their temporary copy as a Syncfusion
                                // Word document. No preview is set when the temp path is null.
                                _wordPreview.WordDocument = new Syncfusion.DocIO.DLS.WordDocument(tempFileName);
                                PreviewControl = _wordPreview;
                            }
                        });
                    }
                    else if (attachment.DataType == AttachmentDataTypes.Excel)
                    {
                        string tempFileName = null;
                        await Task.Run(() => tempFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject));
                        if (tempFileName != null && attachment == SelectedAttachment)
                        {
                            // The spreadsheet is opened by awaiting the preview's Open outside the
                            // background task. Only the temp file extraction runs on a background
                            // task.
                            await _excelPreview.Open(tempFileName);
                            PreviewControl = _excelPreview;
                        }
                    }
                    else if (attachment.DataType == AttachmentDataTypes.PowerPoint)
                    {
                        await Task.Run(() =>
                        {
                            var powerPointFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject);
                            if (powerPointFileName != null)
                            {
                                // Slides are converted once into a PDF beside the temporary
                                // presentation file. An existing PDF with that name is reused, and
                                // the result is shown in the PDF preview.
                                string pdfFileName = Path.ChangeExtension(powerPointFileName, ".pdf");
                                if (!File.Exists(pdfFileName))
                                {
                                    using (IPresentation presentation = Presentation.Open(powerPointFileName))
                                    {
                                        presentation.ChartToImageConverter = new Syncfusion.OfficeChartToImageConverter.ChartToImageConverter();
                                        using (var pdfDocument = Syncfusion.PresentationToPdfConverter.PresentationToPdfConverter.Convert(presentation))
                                        using (var outputStream = new FileStream(pdfFileName, FileMode.Create))
                                        {
                                            pdfDocument.Save(outputStream);
                                        }
                                    }
                                }
                                if (attachment != SelectedAttachment)
                                    return;
                                _pdfPreview.PdfPath = pdfFileName;
                                PreviewControl = _pdfPreview;
                            }
                        });
                    }
                    else if ((attachment.DataType == AttachmentDataTypes.Audio) ||
                        (attachment.DataType == AttachmentDataTypes.Video))
                    {
                        await Task.Run(() =>
                        {
                            var tempFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject);
                            if (tempFileName != null && attachment == SelectedAttachment)
                            {
                                _multimediaPreview.MultimediaPath = tempFileName;
                                PreviewControl = _multimediaPreview;
                            }
                        });
                    }
                    
                    // A load overtaken by a newer selection leaves the preview and info fields to
                    // that newer load.
                    if (attachment != SelectedAttachment)
                        return;

                    // Any data type without a matching branch, or whose temp file was null, leaves
                    // PreviewControl null and marks the preview as unsupported.
                    PreviewNotSupported = PreviewControl == null;

                    // The info panel is filled from the attachment, so InfoChanged becomes false.
                    // A missing file size shows as null rather than zero.
                    if (attachment.FileSize.HasValue)
                        InfoFileSize = attachment.FileSize.Value.ToHumanReadableByteCount();
                    else
                        InfoFileSize = null;
                    InfoFileName = attachment.Name;
                    InfoExtension = attachment.Extension;
                    InfoComments = attachment.Comments;
                    InfoResolution = attachment.ImageResolution;
                }
                else
                {
                    InfoFileName = null;
                    InfoExtension = null;
                    InfoComments = null;
                    InfoResolution = null;
                    InfoFileSize = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Execute.OnUIThread(async () => await ParentWindow.ShowErrorDialog(ex.Message));
            }
            finally
            {
                SelectedAttachmentLoading = false;
            }
        }

        /// <summary>
        /// Destroy image preview.
        /// </summary>

        private void DestroyImagePreview()
        {
            // Only image previews are created per selection, so only they are released here, on
            // the UI thread. The Saving handler is removed before disposal.
            if (PreviewControl is ImagePreviewViewModel imagePreview)
            {
                Execute.OnUIThread(() =>
                {
                    imagePreview.Saving -= ImagePreview_Saving;
                    imagePreview.Dispose();
                });
            }
        }

        /// <summary>
        /// Save attachment to temp file.
        /// </summary>
        
        /// <param name="attachment">Attachment.</param>
        
        /// <returns>Temp file name.</returns>

        private async Task<string> SaveToTemp(AttachmentDto attachment)
        {
            // Extracts the attachment to a temporary file behind a progress dialog. The path is
            // returned as reported by LoadDataToTemp, so callers check it for null and existence.
            string tempFileName = null;
            var pd = await ParentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MultimediaPreparingFile", true));
            await Task.Run(() => tempFileName = attachment.LoadDataToTemp(Database.Multimedia, Project.ModelObject));
            pd.CloseDialog();
            return tempFileName;
        }

        /// <summary>
        /// Update selected image.
        /// </summary>
        
        /// <param name="stream">Image data stream.</param>

        private async Task UpdateSelectedImage(Stream stream)
        {
            try
            {
                // Applies only while a Photo attachment is selected. Other selections leave the
                // edited stream unused.
                if (SelectedAttachment != null && SelectedAttachment.DataType == AttachmentDataTypes.Image)
                {
                    var pd = await ParentWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
                    SelectedAttachmentLoading = true;
                    await Task.Run(async () =>
                    {
                        // The edited image bytes replace the stored data and are saved. The
                        // resolution and size in the info panel are then refreshed from the
                        // attachment's updated values.
                        var data = stream.ToBytes();
                        await SelectedAttachment.UpdateData(Database.Multimedia, data, Project.ModelObject);
                        await Repository.SaveAsync();
                        InfoResolution = SelectedAttachment.ImageResolution;
                        if (SelectedAttachment.FileSize.HasValue)
                            InfoFileSize = SelectedAttachment.FileSize.Value.ToHumanReadableByteCount();
                        else
                            InfoFileSize = null;
                    });
                    pd.CloseDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ParentWindow.ShowErrorDialog(ex.Message);
            }
            finally
            {
                SelectedAttachmentLoading = false;
            }
        }

        #endregion

        #region Event handlers

        private async void DetachedWindowClosed(object sender, EventArgs e)
        {
            // Closing the detached window returns the view to its docked state, but only if it is
            // still detached when the window closes.
            if (Detached)
                await SwitchDetachState();
        }

        private void Attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateAttachmentsCounter();
        }
        
        public async void Drop(DragEventArgs e)
        {
            // A drop is accepted only if DragEnter flagged the drag and an item is loaded. The
            // drag state is cleared first, so the overlay disappears even if adding fails.
            if (AllowDrop && IsDragging)
            {
                IsDragging = false;
                e.Handled = true;
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                    try
                    {
                        if (await CheckMediaStorage(ParentWindow))
                            await AddFiles(files.ToList(), LoadedInventoryItem, ParentWindow);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        await ParentWindow.ShowErrorDialog(ex.Message);
                    }
                }
            }
        }

        public void DragEnter(DragEventArgs e)
        {
            // Only drags that carry files start the drag state. A second DragEnter while already
            // dragging is ignored.
            if (!IsDragging && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                IsDragging = true;
                e.Handled = true;
            }
        }

        public void DragLeave(DragEventArgs e)
        {
            if (IsDragging)
            {
                IsDragging = false;
                e.Handled = true;
            }
        }

        private async void ImagePreview_Saving(object sender, ImageSavingEventArgs e)
        {
            // Cancels the editor's own save and rewinds the stream, so UpdateSelectedImage reads
            // the whole edited image and stores it as the attachment's data instead.
            e.Cancel = true;
            e.Stream.Seek(0, SeekOrigin.Begin);
            await UpdateSelectedImage(e.Stream);
        }

        #endregion
    }
}
