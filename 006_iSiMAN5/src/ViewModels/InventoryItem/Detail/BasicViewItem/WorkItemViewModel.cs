/*
 * Edits a record's planned works as an in-memory list that is written back to the record only on
 * update. Load copies the record's works into an observable collection and clears the selection
 * and the change flag. New, Edit, Delete and the done and accept actions change that collection or
 * the selected work and set the change flag, and Update copies the collection back when the item
 * is valid and changed. Each action checks its Can property first, and the selection setter raises
 * all of them so bound commands re-evaluate. Map and tag actions are offered only for group
 * records.
 */
using System;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System.Collections.ObjectModel;
using iSiMAN5.App;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Global.Dialogs;
using CalroNia.Wpf.Extensions;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    /// <summary>
    /// Works with any inventory DTO type and implements IWorkEditor, so a work can be selected by
    /// Guid or opened by double click from outside.
    /// </summary>
    internal class WorkItemViewModel<T> : BasicViewItemBase<T>, IWorkEditor where T : InventoryItemDto
    {
        private ObservableCollection<WorkDto> _works = new ObservableCollection<WorkDto>();
        private WorkDto _selectedWork = null;

        public WorkItemViewModel(InventoryItemViewBase parent) : base(parent, "TreeWork", false)
        {
            // Spans the full row and sizes to its content, since a NaN height means automatic size
            // in WPF.
            FullWidth = true;
            Height = double.NaN;    //minimal size

            this.Localize("TreeWorkTitle", nameof(Title));
        }

        public ObservableCollection<WorkDto> Works
        {
            get { return _works; }
            set
            {
                if (Equals(Works, value))
                    return;

                _works = value;
                OnPropertyChanged(nameof(Works));
            }
        }
        public WorkDto SelectedWork
        {
            get { return _selectedWork; }
            set
            {
                // Raises every command availability property, because all of them depend on the
                // selection.
                if (Equals(_selectedWork, value))
                    return;

                _selectedWork = value;
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanDone));
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanDoneAccept));
                OnPropertyChanged(nameof(CanShowMap));
                OnPropertyChanged(nameof(CanAddTag));
                OnPropertyChanged(nameof(CanAttachments));
                OnPropertyChanged(nameof(SelectedWork));
            }
        }

        public override bool CanCopyPaste => false;

        public async void New()
        {
            if (CanNew)
            {
                // Opens the editor without a work. On Ok, the work the dialog holds is appended
                // and selected.
                var vm = new WorkEditViewModel(Parent.Parent.Parent.Project, InventoryItem.Type, null);
                var res = await ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    Works.Add(vm.Work);
                    SelectedWork = vm.Work;
                    ValueChanged = true;
                }
            }
        }

        public bool CanNew
        {
            get
            {
                return true;
            }
        }

        public async Task Edit()
        {
            if (CanEdit)
            {
                // The dialog gets the selected work itself, so no list entry is replaced here. The
                // done and accept flags are raised again because the edit may have changed its
                // dates.
                var vm = new WorkEditViewModel(Parent.Parent.Parent.Project, InventoryItem.Type, SelectedWork);
                var res = await ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    ValueChanged = true;
                    OnPropertyChanged(nameof(CanDone));
                    OnPropertyChanged(nameof(CanAccept));
                    OnPropertyChanged(nameof(CanDoneAccept));
                }
            }
        }

        public bool CanEdit
        {
            get
            {
                return SelectedWork != null;
            }
        }

        public async void Delete()
        {
            if (CanDelete)
            {
                var dialog = await ShowDeleteDialog(LocalizationHelper.GetLocalized("SelectedTreeWork"));
                if (dialog.Type == DialogResultType.Yes)
                {
                    Works.Remove(SelectedWork);
                    ValueChanged = true;
                }
            }
        }

        public bool CanDelete
        {
            get
            {
                return SelectedWork != null;
            }
        }

        public void Done()
        {
            if (CanDone)
            {
                // Uses only the date part, so a work done at any time today carries today's date
                // at midnight.
                SelectedWork.DoneDate = DateTime.Now.Date;
                ValueChanged = true;
                OnPropertyChanged(nameof(CanDone));
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanDoneAccept));
            }
        }

        public bool CanDone
        {
            get
            {
                if (SelectedWork != null)
                    return SelectedWork.DoneDate == null;

                return false;
            }
        }

        public void Accept()
        {
            if (CanAccept )
            {
                // Records today's date and the inspector from the program settings as acceptor,
                // and leaves the done date as it is.
                SelectedWork.AcceptanceDate = DateTime.Now.Date;
                SelectedWork.Acceptor = Program.Settings.Inspector;
                ValueChanged = true;
                OnPropertyChanged(nameof(CanDone));
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanDoneAccept));
            }
        }

        public bool CanAccept
        {
            get
            {
                if (SelectedWork != null)
                    return SelectedWork.AcceptanceDate == null;

                return false;
            }
        }

        public void DoneAccept()
        {
            if (CanDoneAccept)
            {
                // Sets both dates at once. This action is offered only when neither date is set,
                // so a work with one date already set goes through Done or Accept separately.
                SelectedWork.DoneDate = DateTime.Now.Date;
                SelectedWork.AcceptanceDate = DateTime.Now.Date;
                SelectedWork.Acceptor = Program.Settings.Inspector;
                ValueChanged = true;
                OnPropertyChanged(nameof(CanDone));
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanDoneAccept));
            }
        }

        public bool CanDoneAccept
        {
            get
            {
                if (SelectedWork != null)
                    return SelectedWork.DoneDate == null && SelectedWork.AcceptanceDate == null;

                return false;
            }
        }

        public async void ShowMap()
        {
            if (CanShowMap)
            {
                await Parent.Parent.Parent.ShowTagInMap(InventoryItem, SelectedWork);
            }
        }

        public bool CanShowMap
        {
            get
            {
                // Map tagging is tied to group records, so individual records never enable these
                // commands.
                return SelectedWork != null && InventoryItem.IsGroup;
            }
        }
        
        public async void AddTag()
        {
            if (CanAddTag)
            {
                await Parent.Parent.Parent.AddTagInMap(InventoryItem, SelectedWork);
            }
        }

        public bool CanAddTag
        {
            get
            {
                return SelectedWork != null && InventoryItem.IsGroup;
            }
        }

        public async void Attachments()
        {
            if (CanAttachments)
            {
                try
                {
                    // A work without a model object has not been saved yet, so a warning is shown
                    // and no attachment dialog opens.
                    if (SelectedWork.ModelObject is null) 
                    {
                        await ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.WorkNotSaved"));
                        return;
                    }

                    var dialog = new ContentDialogViewModel
                    {
                        Title = LocalizationHelper.GetLocalized("WorkAttachments"),
                        Width = 800,
                        Height = 500
                    };
                    // Attachments are looked up by the work's Guid under the work attachment type,
                    // using the project and database of the enclosing views.
                    dialog.Content = new AttachmentsViewModel(dialog, Data.Models.Attachment.AttachmentTypes.Work, SelectedWork.Guid, Parent.Parent.Parent.Project, Parent.Database);
                    await ShowDialog(dialog);
                }
                catch (Exception ex)
                {
                    // Any failure while building or showing the dialog is logged and shown, since
                    // an async void method would otherwise let it escape to the dispatcher.
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanAttachments
        {
            get
            {
                return SelectedWork != null;
            }
        }

        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);
            InventoryItem = inventoryItem;
            OnPropertyChanged(nameof(InventoryItem));

            // The selection is cleared before the list is replaced, so no work of the previous
            // record stays selected. The change flag is reset last because loading is not an edit.
            SelectedWork = null;

            Works = InventoryItem.WorkDtos.ToObservableCollection();

            ValueChanged = false;
        }

        public override void Update()
        {
            base.Update();
            // An invalid or unchanged state leaves the record's works untouched. After writing,
            // the change flag is reset so a second Update does nothing.
            if (IsValid && ValueChanged)
            {
                InventoryItem.WorkDtos = Works.ToList();

                ValueChanged = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            // The work list has no field-level rules, so validation always succeeds.
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        #region IWorkEditor

        public async void RowDoubleClick()
        {
            await Edit();
        }

        public bool SelectWork(Guid workGuid)
        {
            // Returns false and keeps the current selection when no work has the given Guid.
            var work = Works.FirstOrDefault(x => x.Guid == workGuid);
            if (work != null)
            {
                SelectedWork = work;
                return true;
            }
            else
                return false;
        }
        #endregion
    }
}
