/*
 * Edits a list of ListBoxItem values of an object through a WPF ListBox in single or multiple
 * selection mode, reading and setting the selection on the view itself. The selection from Load is
 * applied straight to the attached ListBoxEditorView or, if none is attached yet, kept in
 * _selectOnAttach and applied by AttachView. The ListBox's SelectionChanged event marks changes
 * and, with AutoUpdate, calls Update, which reads the selection back and passes it to
 * SetValueFunc. The _loading and _updating flags keep Load and Update from running inside each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global.Editors;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class ListBoxEditorViewModel<T> : EditorBase<T>, IViewAware
    {
        /// <summary>
        /// Raised by AttachView once a ListBoxEditorView has been accepted, carrying the view and
        /// context that were passed in.
        /// </summary>
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        private ObservableCollection<ListBoxItem> _items;
        private bool _showTitle = true;
        private bool _multipleSelection;
        /// <summary>
        /// Last loaded or written selection. HasChanges here comes from selection events, not from
        /// comparing against this list.
        /// </summary>
        private List<ListBoxItem> _originalValue;
        private Func<T, List<ListBoxItem>> _getValueFunc;
        private Action<T, List<ListBoxItem>> _setValueFunc;
        private string _displayPath;
        /// <summary>
        /// Selection waiting for a view: Load sets it when _view is null, and AttachView applies it
        /// and then clears it.
        /// </summary>
        private List<ListBoxItem> _selectOnAttach;
        /// <summary>
        /// True while Load sets the selection, so the SelectionChanged events it fires don't write
        /// back through Update.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// True while Update writes, so Load returns early if it is reached in the meantime.
        /// </summary>
        private bool _updating;
        protected ListBoxEditorView _view;

        public ListBoxEditorViewModel(string id, ObservableCollection<ListBoxItem> items, Func<T, List<ListBoxItem>> getValueFunc = null,
            Action<T, List<ListBoxItem>> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {
            Items = items;
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
        }

        public ObservableCollection<ListBoxItem> Items
        {
            get => _items;
            private set
            {
                if(Equals(Items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged();
            }
        }

        public bool ShowTitle
        {
            get => _showTitle;
            set
            {
                if(_showTitle == value)
                {
                    return;
                }
                _showTitle = value;
                OnPropertyChanged();
            }
        }

        public bool MultipleSelection
        {
            get => _multipleSelection;
            set
            {
                if(_multipleSelection == value)
                {
                    return;
                }
                _multipleSelection = value;
                // SelectionMode is derived from this flag, so its change is announced as well.
                OnPropertyChanged(nameof(SelectionMode)); 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Extended lets the user select several items with Ctrl and Shift, while Single allows
        /// only one item.
        /// </summary>
        public SelectionMode SelectionMode => MultipleSelection ? SelectionMode.Extended : SelectionMode.Single;

        /// <summary>
        ///     If not specified, Load method will throws error.
        /// </summary>
        public Func<T, List<ListBoxItem>> GetValueFunc
        {
            get => _getValueFunc;
            set
            {
                if(Equals(GetValueFunc, value))
                {
                    return;
                }
                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If not specified, Update method will throws error.
        /// </summary>
        public Action<T, List<ListBoxItem>> SetValueFunc
        {
            get => _setValueFunc;
            set
            {
                if(Equals(SetValueFunc, value))
                {
                    return;
                }
                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        public string DisplayPath
        {
            get => _displayPath;
            set
            {
                if(string.Equals(_displayPath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayPath = value;
                OnPropertyChanged();
            }
        }

        public override void Load(T objectToLoad)
        {
            if(GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            // If SetValueFunc leads back into Load during Update, this returns before touching the
            // selection, so the value just written isn't reloaded over it.
            if(_updating)
            {
                return;
            }

            _loading = true;
            LoadedObject = objectToLoad;

            _originalValue = GetValueFunc.Invoke(objectToLoad);
            if (MultipleSelection)
            {
                if(_view == null)
                {
                    _selectOnAttach = _originalValue;
                }
                else
                {
                    // Clearing and adding items fire SelectionChanged, which sets HasChanges and
                    // may call Update. Update returns at once because _loading is set, and
                    // HasChanges is reset below.
                    _view.ListBox.SelectedItems.Clear();
                    _originalValue?.ForEach(x => _view.ListBox.SelectedItems.Add(x));
                }
                
            }
            else
            {
                // Single mode keeps only the first item. For example, [A, B] selects A, while null
                // or an empty list clears the selection.
                var value = (_originalValue == null || _originalValue.Count == 0) ? null : _originalValue.First();
                if(_view == null)
                {
                    // A null value here means there is no selection to apply when the view
                    // attaches.
                    _selectOnAttach = (value == null) ? null : new List<ListBoxItem> { value };
                }
                else
                {
                    _view.ListBox.SelectedItem = value;
                }
            }
            // Reset last, after the selection events above have set it to true.
            HasChanges = false;
            _loading = false;
        }

        public override void Update()
        {
            if(SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            if(_loading)
            {
                return;
            }

            var newValues = new List<ListBoxItem>();
            
            // The selection is read from the view only when the value is valid, changed and a view
            // is attached. Otherwise nothing is written to the object.
            if(IsValid && HasChanges && _view != null)
            {
                _updating = true;
                if (MultipleSelection)
                {
                    // Copies SelectedItems into a new list, so later selection changes don't alter
                    // the stored value.
                    newValues = _view.ListBox.SelectedItems.Cast<ListBoxItem>().ToList();
                }
                else
                {
                    if(_view.ListBox.SelectedItem != null)
                    {
                        newValues = new List<ListBoxItem> { _view.ListBox.SelectedItem as ListBoxItem };
                    }
                }
                SetValueFunc.Invoke(LoadedObject, newValues);
                _originalValue = newValues;
            }

            HasChanges = false;
            _updating = false;
        }

        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        public void AttachView(object view, object context = null)
        {
            // A view of any other type leaves _view null, and nothing else happens.
            _view = view as ListBoxEditorView;
            if (_view != null)
            {
                if(_selectOnAttach != null)
                {
                    if (MultipleSelection)
                    {
                        // Set directly so the mode is Extended before SelectedItems is changed,
                        // because a WPF ListBox only allows changing SelectedItems in a multiple
                        // selection mode.
                        _view.ListBox.SelectionMode = SelectionMode.Extended;
                        _view.ListBox.SelectedItems.Clear();
                        _selectOnAttach.ForEach(x => _view.ListBox.SelectedItems.Add(x));
                    }
                    else
                    {
                        _view.ListBox.SelectedItem = _selectOnAttach.FirstOrDefault();
                    }
                    _selectOnAttach = null;
                }
                // Subscribed after the pending selection is applied, so that initial selection
                // raises no change and triggers no Update.
                _view.ListBox.SelectionChanged += ListBox_SelectionChanged;
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
            }
        }

        /// <summary>
        /// Returns null until a ListBoxEditorView has been attached.
        /// </summary>
        public System.Object GetView(object context = null)
        {
            return _view;
        }

        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectionChanged();
        }

        private void SelectionChanged()
        {
            // Any selection event counts as a change, even one that reselects the loaded items.
            HasChanges = true;

            if (AutoUpdate)
            {
                Update();
            }
        }
    }
}
