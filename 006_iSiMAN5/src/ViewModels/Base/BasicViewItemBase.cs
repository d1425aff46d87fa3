/*
 * Builds on the editor base for the fields of an inventory item view. Each field knows its parent
 * view and group, carries a note and an optional glossary, and can be marked mandatory by the
 * project for its item type. The non-generic class owns the note and glossary dialogs and the
 * change flags that raise EditEnd. The generic class ties the field to an item DTO, compares the
 * note with the note read at load time, and writes it back on Update. Mandatory fields count as
 * required and stay visible while ForceVisibility is on.
 */
#nullable enable
using System;
using System.Windows;

using CalroNia.Wpf.Extensions;

using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using System.Windows.Controls;
using System.Security.AccessControl;
using iSiMAN5.App.Model.Interfaces;
using System.Linq;
using iSiMAN5.App.Model.Dto;
using System.ComponentModel.Design;
using System.ComponentModel.DataAnnotations;
using NetTopologySuite.Index.HPRtree;
using Mapsui;
using Mapsui.UI.Wpf;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using iSiMAN5.App;
using System.Drawing.Drawing2D;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Base
{
    public abstract class BasicViewItemBase
        : EditorBase, Interfaces.IChild<InventoryItemViewBase>
    {
        #region Private Members
        private InventoryItemViewBase? _parent;

        private InventoryItemBasicViewGroup? _group;
        private string? _note;
        private bool _noteChanged;
        private bool _hasGlossary;
        private string? _glossary;
        private bool _canMoveToAnotherGroup = true;
        private bool _isConfigurable = true;
        private bool _valueChanged;
        private bool _isMandatory;
        private bool _autoRaiseEditEnd = true;
        #endregion

        #region Constructors

        public BasicViewItemBase(InventoryItemViewBase parent, string id, bool setTitle)
        : base(id, setTitle)
        {
            Parent = parent;

            // Setting ValueChanged to true raises EditEnd only while AutoRaiseEditEnd is on; that
            // property is protected, so only derived fields can turn it off.
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(ValueChanged))
                {
                    if (ValueChanged && AutoRaiseEditEnd)
                        OnEditEnd();
                }
            };
        }
        #endregion

        #region Public Properties

        public InventoryItemViewBase? Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        public InventoryItemBasicViewGroup? Group
        {
            get => _group;
            set
            {
                if (Equals(_group, value))
                    return;

                _group = value;
                OnPropertyChanged(nameof(Group));
            }
        }

        public string? Note
        {
            get => _note;
            set
            {
                if (string.Equals(_note, value, StringComparison.Ordinal))
                    return;

                _note = value;
                // HasNote is derived from Note, so it is announced with every note change.
                OnPropertyChanged(nameof(HasNote));
                OnPropertyChanged(nameof(Note));
            }
        }

        public bool HasNote
        {
            // An empty note and a null note both count as no note.
            get => !string.IsNullOrEmpty(Note);
        }

        public bool NoteChanged
        {
            get => _noteChanged;
            set
            {
                if (_noteChanged == value)
                    return;

                _noteChanged = value;
                // HasChanges is computed from this flag, so it is announced too.
                OnPropertyChanged(nameof(HasChanges));
                OnPropertyChanged(nameof(NoteChanged));
            }
        }

        public bool HasGlossary
        {
            get => _hasGlossary;
            set
            {
                if (_hasGlossary == value)
                    return;

                _hasGlossary = value;
                OnPropertyChanged(nameof(HasGlossary));
            }
        }

        public string? Glossary
        {
            get => _glossary;
            set
            {
                if (string.Equals(_glossary, value, StringComparison.Ordinal))
                    return;

                _glossary = value;
                OnPropertyChanged(nameof(Glossary));
            }
        }

        public bool CanMoveToAnotherGroup
        {
            get => _canMoveToAnotherGroup;
            set
            {
                if (_canMoveToAnotherGroup == value)
                    return;

                _canMoveToAnotherGroup = value;

                OnPropertyChanged(nameof(CanMoveToAnotherGroup));
            }
        }

        public bool IsConfigurable
        {
            get => _isConfigurable;
            internal set
            {
                if (_isConfigurable == value)
                    return;

                _isConfigurable = value;
                OnPropertyChanged(nameof(IsConfigurable));
            }
        }

        public bool ValueChanged
        {
            get => _valueChanged;
            set
            {
                // There is no equality guard: every assignment, even of the same value, raises the
                // notifications, so each set to true can raise EditEnd again.
                _valueChanged = value;
                OnPropertyChanged(nameof(HasChanges));
                OnPropertyChanged(nameof(ValueChanged));
            }
        }

        public override bool HasChanges
        {
            // Ignores the base field: HasChanges follows only ValueChanged and NoteChanged.
            get => ValueChanged || NoteChanged;
        }

        public bool IsMandatory
        {
            get => _isMandatory;
            protected set
            {
                if (_isMandatory == value)
                    return;

                _isMandatory = value;

                // IsRequired and IsVisible both read IsMandatory, so they are announced with it.
                OnPropertyChanged(nameof(IsRequired));
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(IsMandatory));
            }
        }

        public override bool IsRequired
        {
            // Example: a field that is not set as required but is listed as mandatory reports
            // IsRequired as true.
            get => base.IsRequired || IsMandatory;
        }

        public override bool IsVisible
        {
            // Adds to the base rule: a mandatory field stays visible while ForceVisibility is on,
            // even when it is disabled, valid and unchanged.
            get => base.IsVisible || (IsMandatory && ForceVisibility);
        }

        protected bool AutoRaiseEditEnd
        {
            get => _autoRaiseEditEnd;
            set
            {
                if (_autoRaiseEditEnd == value)
                    return;

                _autoRaiseEditEnd = value;
                OnPropertyChanged(nameof(AutoRaiseEditEnd));
            }
        }

        public abstract bool CanCopyPaste { get; }
        #endregion

        #region Methods


        public async void EditNote()
        {
            try
            {
                var vm = new NoteEditViewModel(Note, Title);

                var dialogResult = await ShowDialog(vm);

                if (dialogResult.Type == DialogResultType.Ok)
                {
                    // Confirmed data that is empty, whitespace-only or not a string clears the
                    // note to null; any other dialog result leaves the note as it was.
                    if (dialogResult.Data is string str && !string.IsNullOrWhiteSpace(str))
                        Note = str;
                    else
                        Note = null;
                }
            }
            catch (Exception exc)
            {
                // Failures while showing the dialog are logged and shown in an error dialog,
                // because an async void method has no caller to receive them.
                Log.Error(exc);
                await ShowErrorDialog(exc.Message);
            }
        }

        public async void OpenGlossary()
        {
            // Nothing opens while HasGlossary is false, whatever Glossary holds; the dialog result
            // is not used.
            if (HasGlossary)
            {
                try
                {
                    var vm = new GlossaryViewModel(Glossary, Title);

                    await ShowDialog(vm);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    await ShowErrorDialog(exc.Message);
                }
            }
        }

        public abstract void RefreshValue();

        #endregion
    }

    /// <summary>
    /// A field bound to an inventory item DTO of type T; T also decides which project list sets
    /// IsMandatory.
    /// </summary>
    internal abstract class BasicViewItemBase<T>
        : BasicViewItemBase
        where T : InventoryItemDto
    {
        #region Private Members
        private string? _originalNote;
        private T? _inventoryItem;
        #endregion

        #region Constructors

        public BasicViewItemBase(InventoryItemViewBase parent, string id, bool setTitle = true)
        : base(parent, id, setTitle)
        {
            // The base constructor has already set Parent, so the chain up to the project can be
            // walked here. Types other than these four leave IsMandatory false.
            if (typeof(T) == typeof(TreeDto))
                this.IsMandatory = Parent!.Parent!.Parent!.Project.TreeMandatoryItems.Contains(id);
            else if (typeof(T) == typeof(TreeGroupDto))
                this.IsMandatory = Parent!.Parent!.Parent!.Project.TreeGroupMandatoryItems.Contains(id);
            else if (typeof(T) == typeof(ShrubDto))
                this.IsMandatory = Parent!.Parent!.Parent!.Project.ShrubMandatoryItems.Contains(id);
            else if (typeof(T) == typeof(ShrubGroupDto))
                this.IsMandatory = Parent!.Parent!.Parent!.Project.ShrubGroupMandatoryItems.Contains(id);


            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Note))
                {
                    // NoteChanged is recomputed on each note change by comparing with the note
                    // read in Load, so editing a note back to its loaded text clears the flag.
                    NoteChanged = Note != _originalNote;
                }
                else if (e.PropertyName == nameof(NoteChanged))
                {
                    // A note change raises EditEnd regardless of AutoRaiseEditEnd.
                    if (NoteChanged)
                        OnEditEnd();
                }
            };
        }
        #endregion

        #region Public Properties
        public T? InventoryItem
        {
            get => _inventoryItem;
            protected set
            {
                if (Equals(_inventoryItem, value))
                    return;

                _inventoryItem = value;
                OnPropertyChanged(nameof(InventoryItem));
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Reads the note stored on the item under this field's id. InventoryItem is not assigned
        /// here, and RefreshValue and Update act only once it is set.
        /// </summary>
        public virtual void Load(T inventoryItem)
        {
            // The baseline is stored before Note is set, so the Note handler compares against the
            // new baseline.
            _originalNote = inventoryItem.GetNote(this.Id!);
            Note = _originalNote;
        }

        public virtual void Update()
        {
            // Writes back only a changed note, and only when an item is bound. The written note
            // then becomes the new baseline and NoteChanged is cleared, which does not raise
            // EditEnd.
            if (NoteChanged && InventoryItem != null)
            {
                InventoryItem.SetNote(this.Id!, Note);

                _originalNote = Note;
                NoteChanged = false;
            }
        }

        public override void RefreshValue()
        {
            // Reloading from the bound item goes through the virtual Load, so derived fields
            // reread their values and an unsaved note is replaced by the stored one.
            if (InventoryItem != null)
                Load(InventoryItem);
        }
        #endregion
    }
}
