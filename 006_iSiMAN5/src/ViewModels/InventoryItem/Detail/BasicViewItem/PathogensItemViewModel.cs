/*
 * Edits a tree's pathogen list in memory and writes it back to the record on update. Each entry
 * carries an Index that is kept as a gapless 0-based position: New appends with the next number
 * and Delete renumbers the rest. The selection drives edit and delete availability, and a double
 * click opens the editor for the selected entry.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    /// <summary>
    /// Bound to TreeDto only, so it serves individual tree records.
    /// </summary>
    internal class PathogensItemViewModel : BasicViewItemBase<TreeDto>
    {
        private ObservableCollection<TreePathogenDto> _pathogens = new ObservableCollection<TreePathogenDto>();
        private TreePathogenDto _selectedPathogen;

        public PathogensItemViewModel(InventoryItemViewBase parent) : base(parent, "Pathogens", false)
        {
            FullWidth = true;
            Height = double.NaN;    //minimal size

            this.Localize("PathogensTitle", nameof(Title));
        }

        public ObservableCollection<TreePathogenDto> Pathogens
        {
            get { return _pathogens; }
            set
            {
                if (Equals(Pathogens, value))
                    return;

                _pathogens = value;
                OnPropertyChanged(nameof(Pathogens));
            }
        }

        public TreePathogenDto SelectedPathogen
        {
            get { return _selectedPathogen; }
            set
            {
                if (Equals(_selectedPathogen, value))
                    return;

                _selectedPathogen = value;
                // Raises edit and delete availability again, since both depend on having a
                // selection.
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(SelectedPathogen));
            }
        }

        public override bool CanCopyPaste => false;

        public async void New()
        {
            if (CanNew)
            {
                var vm = new PathogenEditViewModel(Database, Parent.Parent.Parent.Project);
                var res = await ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    // On Ok, the pathogen built by the dialog gets an Index equal to the current
                    // count. With 3 entries (0, 1, 2), the new one gets 3.
                    var pathogen = vm.TreePathogen;
                    pathogen.Index = Pathogens.Count;
                    Pathogens.Add(pathogen);
                    SelectedPathogen = pathogen;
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
                // The dialog gets the selected entry, so only the change flag is set here on Ok.
                var vm = new PathogenEditViewModel(Database, SelectedPathogen, Parent.Parent.Parent.Project);
                var res = await ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    ValueChanged = true;
                }
            }
        }

        public bool CanEdit
        {
            get
            {
                return SelectedPathogen != null;
            }
        }

        public async void Delete()
        {
            if (CanDelete)
            {
                // The confirmation names the pathogen by its display text.
                var dialog = await ShowDeleteDialog(LocalizationHelper.GetLocalized("PathogenPlusName", SelectedPathogen.PathogenDto.DisplayText));
                if (dialog.Type == DialogResultType.Yes)
                {
                    Pathogens.Remove(SelectedPathogen);
                    // Renumbers the remaining entries in their old Index order. Deleting index 1
                    // from 0, 1, 2 leaves 0 and 2, which become 0 and 1.
                    var index = 0;
                    foreach (var p in Pathogens.OrderBy(x => x.Index))
                        p.Index = index++;
                    ValueChanged = true;
                }
            }
        }

        public bool CanDelete
        {
            get
            {
                return SelectedPathogen != null;
            }
        }

        public override void Load(TreeDto inventoryItem)
        {
            base.Load(inventoryItem);
            InventoryItem = inventoryItem;

            // Copies the record's list so edits stay local until Update. The change flag is reset
            // because loading is not an edit.
            Pathogens = InventoryItem.TreePathogenDtos.ToObservableCollection();

            ValueChanged = false;
        }

        public override void Update()
        {
            base.Update();
            // Writes back only a valid, changed list and then clears the flag, so repeated calls
            // do nothing.
            if (IsValid && ValueChanged)
            {
                InventoryItem.TreePathogenDtos = Pathogens.ToList();

                ValueChanged = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            // No field-level rules apply to the list, so validation always succeeds.
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        public async void RowDoubleClick()
        {
            await Edit();
        }
    }
}
