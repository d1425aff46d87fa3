/*
 * Loads the multimedia attachments of one inventory item from the database and lets the user step
 * through them one at a time, showing an "n / total" counter, and opens the selected attachment in
 * the parent project detail's multimedia center. LoadData always clears the current state and
 * remembers the requested item. It only queries when the preview is active, meaning the expanded
 * setting is on and the parent's inventory item list is visible. When the expanded setting turns
 * on, the remembered item is loaded, so an item picked while the panel was collapsed appears once
 * the panel opens. Navigation relies on a 1-based SelectedAttachmentIndex that
 * UpdateAttachmentsCounter keeps in sync with SelectedAttachment after every selection change and
 * every load.
 */
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.ViewModels.Project.Detail;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia
{
    /// <summary>
    /// Preview of inventory item multimedia.
    /// </summary>
    public class MultimediaPreviewViewModel : ViewModelBase, iSiMAN5.ViewModels.Interfaces.IChild<ProjectDetailViewModel>
    {
        #region Fields

        /// <summary>
        /// Orders each loaded list by FullName; it is applied once per load, before the list is
        /// published.
        /// </summary>
        private readonly NaturalComparer<AttachmentDto> _attachmentComparer
            = new NaturalComparer<AttachmentDto>(x => x.FullName);

        /// <summary>
        /// Holds the item from the most recent LoadData call even when that call loaded nothing
        /// because the preview was inactive. LoadedInventoryItem, by contrast, is set only when a
        /// load actually runs.
        /// </summary>
        private InventoryItemDto _lastLoadedInventoryItem;
        private ProjectDetailViewModel mvParent;
        private List<AttachmentDto> mvAttachments;
        private AttachmentDto mvSelectedAttachment;
        private string mvAttachmentsCounter;
        private InventoryItemDto mvLoadedInventoryItem;
        /// <summary>
        /// Kept in step with Attachments.Count by UpdateAttachmentsCounter, and 0 when there is no
        /// list.
        /// </summary>
        private int mvAttachmentsCount;
        /// <summary>
        /// Holds the 1-based position of the selection, or 0 when nothing is selected.
        /// </summary>
        private int mvSelectedAttachmentIndex;

        #endregion

        #region Constructors

        public MultimediaPreviewViewModel(ProjectDetailViewModel parent, IDatabase database) : base(database)
        {
            Parent = parent;

            // Each selection change recomputes the index and the counter text, which in turn
            // re-raises CanPrevious and CanNext.
            PropertyChanged += (o, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(SelectedAttachment):
                            UpdateAttachmentsCounter();
                            break;
                    }
                };
            // This subscribes to an application-wide settings object, which keeps a reference to
            // this instance until Dispose unsubscribes.
            App.Program.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the parent view model.
        /// </summary>
        public ProjectDetailViewModel Parent
        {
            get
            {
                return mvParent;
            }

            private set
            {
                if (Equals(mvParent, value))
                {
                    return;
                }

                mvParent = value;
                // IsActive reads Parent, so it is re-raised whenever the parent changes.
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Gets loaded attachments.
        /// </summary>
        public List<AttachmentDto> Attachments
        {
            get
            {
                return mvAttachments;
            }

            private set
            {
                if (Equals(Attachments, value))
                {
                    return;
                }

                mvAttachments = value;
                OnPropertyChanged(nameof(Attachments));
            }
        }

        /// <summary>
        /// Gets the selected attachment.
        /// </summary>
        public AttachmentDto SelectedAttachment
        {
            get
            {
                return mvSelectedAttachment;
            }

            private set
            {
                if (Equals(mvSelectedAttachment, value))
                {
                    return;
                }

                mvSelectedAttachment = value;
                // CanOpenMultimediaCenter depends only on the selection, so it is re-raised with
                // it.
                OnPropertyChanged(nameof(CanOpenMultimediaCenter));
                OnPropertyChanged(nameof(SelectedAttachment));
            }
        }

        /// <summary>
        /// Gets attachments counter.
        /// </summary>
        public string AttachmentsCounter
        {
            get
            {
                return mvAttachmentsCounter;
            }

            private set
            {
                if (string.Equals(mvAttachmentsCounter, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvAttachmentsCounter = value;
                OnPropertyChanged(nameof(AttachmentsCounter));
            }
        }

        /// <summary>
        /// Gets currently loaded inventory item.
        /// </summary>
        public InventoryItemDto LoadedInventoryItem
        {
            get
            {
                return mvLoadedInventoryItem;
            }

            private set
            {
                if (Equals(mvLoadedInventoryItem, value))
                {
                    return;
                }

                mvLoadedInventoryItem = value;
                OnPropertyChanged(nameof(LoadedInventoryItem));
            }
        }

        /// <summary>
        /// Gets whether the preview is currently active.
        /// </summary>
        private bool IsActive => App.Program.Settings.ProjectDetailMultimediaPreviewExpanded && Parent.InventoryItemListControl.IsVisible;

        /// <summary>
        /// Gets the number of attachments.
        /// </summary>
        private int AttachmentsCount
        {
            get
            {
                return mvAttachmentsCount;
            }

            set
            {
                if (mvAttachmentsCount == value)
                {
                    return;
                }

                mvAttachmentsCount = value;
                // Both navigation guards depend on the count and the index, so they are re-raised
                // when either changes.
                OnPropertyChanged(nameof(CanPrevious));
                OnPropertyChanged(nameof(CanNext));
                OnPropertyChanged(nameof(AttachmentsCount));
            }
        }

        /// <summary>
        /// Gets currently selected attachment index.
        /// </summary>
        private int SelectedAttachmentIndex
        {
            get
            {
                return mvSelectedAttachmentIndex;
            }

            set
            {
                if (mvSelectedAttachmentIndex == value)
                {
                    return;
                }

                mvSelectedAttachmentIndex = value;
                OnPropertyChanged(nameof(CanPrevious));
                OnPropertyChanged(nameof(CanNext));
                OnPropertyChanged(nameof(SelectedAttachmentIndex));
            }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Dispose the ViewModel.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                App.Program.Settings.PropertyChanged -= Settings_PropertyChanged;
                // Dropping the parent reference runs the setter, which also raises the IsActive
                // and Parent notifications.
                Parent = null;
            }
        }

        #endregion

        #region Command methods

        /// <summary>
        /// Select a previous attachment (if any).
        /// </summary>
        public void Previous()
        {
            if (!CanPrevious)
            {
                return;
            }

            // The index is 1-based, so the current item is at index - 1 and the previous one at
            // index - 2. With five items and the third selected, the index is 3 and this picks
            // Attachments[1], the second item. Because CanPrevious requires an index above 1, the
            // subscript is never negative.
            SelectedAttachment = Attachments[SelectedAttachmentIndex - 2];
        }

        /// <summary>
        /// Gets whether it is possible to select a previous attachment.
        /// </summary>
        /// <returns>True if it is possible to select a previous attachment, otherwise false.</returns>
        public bool CanPrevious => AttachmentsCount > 0 && SelectedAttachmentIndex > 1;

        /// <summary>
        /// Select a next attachment (if any).
        /// </summary>
        public void Next()
        {
            if (!CanNext)
            {
                return;
            }

            // Because the index is 1-based, Attachments[index] is the item after the current one:
            // with the third of five selected, the index is 3 and this picks Attachments[3], the
            // fourth item. Because CanNext requires the index to be below the count, the subscript
            // stays inside the list.
            SelectedAttachment = Attachments[SelectedAttachmentIndex];
        }

        /// <summary>
        /// Gets whether it is possible to select a next attachment.
        /// </summary>
        /// <returns>True if it is possible to select a next attachment, otherwise false.</returns>
        public bool CanNext => AttachmentsCount > 0 && SelectedAttachmentIndex < AttachmentsCount;

        /// <summary>
        /// Open multimedia center.
        /// </summary>
        public async void OpenMultimediaCenter()
        {
            if (!CanOpenMultimediaCenter)
            {
                return;
            }

            // Only the attachment's Guid is handed to the parent, which opens the multimedia
            // center.
            await Parent.ShowMultimediaCenter(SelectedAttachment.Guid);
        }

        /// <summary>
        /// Whether multimedia center can be opened.
        /// </summary>
        /// <returns>True if multimedia center can be opened.</returns>
        public bool CanOpenMultimediaCenter => SelectedAttachment != null;

        #endregion

        #region Public methods

        /// <summary>
        /// Load multimedia attachments for a specified inventory item.
        /// </summary>
        /// <param name="inventoryItem">Inventory item.</param>
        public async Task LoadData(InventoryItemDto inventoryItem)
        {
            try
            {
                // The item is stored before the IsActive check, so expanding the panel later can
                // still load it.
                _lastLoadedInventoryItem = inventoryItem;
                // All three are cleared first, so an inactive call leaves the preview empty.
                // Setting SelectedAttachment to null also fires the counter update, which resets
                // the count and the index to 0.
                Attachments = null;
                SelectedAttachment = null;
                LoadedInventoryItem = null;

                // Do not load anything when it is not shown or hidden
                if (IsActive)
                {
                    // Loading is reset in the finally block on every path, including the inactive
                    // path where it was never set.
                    Loading = true;
                    LoadedInventoryItem = inventoryItem;

                    var attachments = new List<AttachmentDto>();

                    // A null item still publishes an empty list, so the preview shows no
                    // attachments and the counter is cleared.
                    if (inventoryItem != null)
                    {
                        ResetRepository();

                        // Get data from a db
                        await Task.Run(async () =>
                            {
                                // The query and the DTO setup run on the thread pool. The query
                                // keeps only Multimedia attachments of this item and loads their
                                // thumbnails in the same query.
                                var dbAttachments = await Repository
                                    .GetQueryable<Data.Models.InventoryItemAttachment>()
                                    .Where(x => x.InventoryItemGuid == inventoryItem.Guid
                                                && (x.DataType == Data.Models.Attachment.AttachmentDataTypes.Image || x.DataType == Data.Models.Attachment.AttachmentDataTypes.Audio || x.DataType == Data.Models.Attachment.AttachmentDataTypes.Video))
                                    .Include(x => x.Thumbnail)
                                    .ToListAsync();

                                foreach (var dbAttachment in dbAttachments)
                                {
                                    var attachment = AttachmentDto.FromModel(dbAttachment);
                                    // Each DTO is initialized one after another using the
                                    // multimedia database and the parent's project model; a
                                    // failure here goes to the catch below and leaves Attachments
                                    // as the null set earlier.
                                    await attachment.Init(Database.Multimedia, Parent.Project.ModelObject);
                                    attachments.Add(attachment);
                                }
                            });
                    }

                    // The list is sorted completely before it is assigned, so Attachments never
                    // exposes an unsorted or partly filled list.
                    attachments.Sort(_attachmentComparer);
                    Attachments = attachments;

                    if (Attachments.Count > 0)
                    {
                        // Selecting the first item fires the selection handler, so the index
                        // becomes 1 and the counter reads "1 / n".
                        SelectedAttachment = Attachments.First();
                    }
                }

                // This explicit update covers the cases where the selection did not change and the
                // handler did not fire, for example an empty result or an inactive call, where the
                // selection stays null.
                UpdateAttachmentsCounter();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The error dialog is shown through Execute.OnUIThread, so it opens on the UI
                // thread.
                Execute.OnUIThread(async () => await ShowErrorDialog(ex.Message));
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Refresh inventory item detail.
        /// </summary>
        public async Task Refresh()
        {
            // An inactive LoadData leaves LoadedInventoryItem null, so in that state a refresh
            // does nothing.
            if (LoadedInventoryItem != null)
            {
                await LoadData(LoadedInventoryItem);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Update the attachments counter.
        /// </summary>
        private void UpdateAttachmentsCounter()
        {
            // Example: with four attachments and the second one selected, the count is 4, the
            // index is 2 and the counter reads "2 / 4".
            if (Attachments != null && Attachments.Count > 0)
            {
                AttachmentsCount = Attachments.Count;

                if (SelectedAttachment != null)
                {
                    // IndexOf is 0-based, hence the +1; an attachment missing from the list gives
                    // -1 + 1, which is 0.
                    SelectedAttachmentIndex = Attachments.IndexOf(SelectedAttachment) + 1;
                }
                else
                {
                    SelectedAttachmentIndex = 0;
                }

                AttachmentsCounter = $"{SelectedAttachmentIndex} / {AttachmentsCount}";
            }
            else
            {
                // Setting both numbers to 0 makes CanPrevious and CanNext false.
                AttachmentsCounter = null;
                AttachmentsCount = 0;
                SelectedAttachmentIndex = 0;
            }
        }

        /// <summary>
        /// Listen to setting property change.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only expanding triggers a reload; collapsing the panel leaves the loaded data as
                // it is.
                case nameof(App.Program.Settings.ProjectDetailMultimediaPreviewExpanded):
                    if (App.Program.Settings.ProjectDetailMultimediaPreviewExpanded)
                    {
                        // The remembered item is used instead of LoadedInventoryItem, because the
                        // latter stays null when the last LoadData call ran while the panel was
                        // collapsed.
                        await LoadData(_lastLoadedInventoryItem);
                    }
                    break;
            }
        }

        #endregion
    }
}
