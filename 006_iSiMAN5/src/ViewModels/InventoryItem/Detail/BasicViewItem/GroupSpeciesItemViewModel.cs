/*
 * Embeds a group species editor for group records and mirrors its state into this item. The inner
 * editor's errors, validity and pending changes are copied across on construction and on each of
 * its property changes. Load hands it the record's type and a copy of its species list on the UI
 * thread. Update writes the list back and clears the inner editor's changes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Caliburn.Micro;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    internal class GroupSpeciesItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto, App.Model.Interfaces.IInventoryItemGroupDto
    {
        private GroupSpeciesViewModel _groupSpeciesVM;

        public GroupSpeciesItemViewModel(InventoryItemViewBase parent) : base(parent, "GroupPlantSpecies", true)
        {
            Width = 400;
            Height = Double.NaN;
            MinHeight = 95;


            GroupSpeciesVM = new GroupSpeciesViewModel(parent.Parent.Parent.Project, Parent.Database, null, false);
            Errors = GroupSpeciesVM.Errors;
            IsValid = GroupSpeciesVM.IsValid;
            // Listens through the WPF weak event manager. The empty property name subscribes to
            // every property change of the inner editor.
            PropertyChangedEventManager.AddHandler(GroupSpeciesVM, GroupSpeciesVM_PropertyChanged, string.Empty);

        }

        public GroupSpeciesViewModel GroupSpeciesVM
        {
            get { return _groupSpeciesVM; }
            set
            {
                if (Equals(_groupSpeciesVM, value))
                    return;

                _groupSpeciesVM = value;
                OnPropertyChanged(nameof(GroupSpeciesVM));
            }
        }

        public override bool CanCopyPaste => false;

        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);
            InventoryItem = inventoryItem;
            // Execute.OnUIThread runs the assignments on the UI thread, so Load may be called from
            // another thread.
            Execute.OnUIThread(() =>
            {
                GroupSpeciesVM.InventoryItemType = InventoryItem.Type;
                GroupSpeciesVM.GroupSpecies = InventoryItem.InventoryItemGroupSpeciesDtos.ToObservableCollection();
            });
        }

        public override void Update()
        {
            base.Update();
            if (IsValid && ValueChanged)
            {
                InventoryItem.InventoryItemGroupSpeciesDtos = GroupSpeciesVM.GroupSpecies.ToList(); ;

                // Clearing the inner editor's changes marks the species list as saved there.
                GroupSpeciesVM.ClearChanges();
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        private void GroupSpeciesVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Comparing with nameof(IsValid) matches the inner editor's IsValid property name, so
            // errors and validity are copied together.
            if (e.PropertyName == nameof(IsValid))
            {
                Errors = GroupSpeciesVM.Errors;
                IsValid = GroupSpeciesVM.IsValid;
            }

            if (e.PropertyName == nameof(GroupSpeciesVM.HasChanges))
            {
                ValueChanged = GroupSpeciesVM.HasChanges;
            }
        }
    }
}
