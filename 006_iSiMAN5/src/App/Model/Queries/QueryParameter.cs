/*
 * Wraps an EasyQuery QueryParam as a bindable parameter whose Value starts from the param's
 * ValueAsObject and is edited through an editor view model. The editor is built once, on the first
 * read of Editor, and is chosen by the param's DataType. It reads and writes Value through the
 * lambdas it is given. Options feeds a combo box for types without a dedicated editor, so it must
 * be assigned before Editor is first read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EasyData;
using Korzh.EasyQuery;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Model.Base;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using CalroNia.Wpf.Extensions;


namespace iSiMAN5.App.Model.Queries
{
    class QueryParameter : NotifyPropertyChangedBase
    {
        private object _value;
        private QueryParam _queryParam;
        private EditorBase<QueryParameter> _editor;
        private ObservableCollection<ListBoxTextItem<string>> _options;


        public QueryParameter(QueryParam param)
        {
            // QueryParam must be set first because Value is seeded from it; a null param passes
            // the setter's equality check and then fails when ValueAsObject is read.
            QueryParam = param;
            Value = QueryParam.ValueAsObject;
        }


        public string Title => QueryParam.Caption; 
        public object Value
        {
            get => _value;
            set
            {
                // Object equality on boxed values: int 5 over int 5 raises nothing, but int 5 over
                // long 5 counts as a change.
                if (Equals(_value, value)) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public QueryParam QueryParam
        {
            get => _queryParam;
            private set
            {
                if (Equals(_queryParam, value)) return;
                _queryParam = value;
                // Title and Editor derive from the param, so bindings to them are told to refresh
                // too.
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Editor));
                OnPropertyChanged(nameof(QueryParam));
            }
        }

        public EditorBase<QueryParameter> Editor
        {
            get
            {
                // Built only once; later reads return the cached editor.
                if (_editor == null)
                    _editor = GetEditor();
                return _editor;
            }
        }
        public ObservableCollection<ListBoxTextItem<string>> Options
        {
            get => _options;
            set
            {
                if (Equals(Options, value)) return;
                _options = value;
                OnPropertyChanged(nameof(Editor));
                OnPropertyChanged(nameof(Options));
            }
        }


        private EditorBase<QueryParameter> GetEditor()
        {
            EditorBase<QueryParameter> editor = null;
            switch (QueryParam.DataType)
            {
                // All integer widths share an int? editor that converts Value when loading and
                // writes the typed int back into Value.
                case DataType.Byte:
                case DataType.Word:
                case DataType.Int32:
                case DataType.Int64:
                    editor = new IntegerEditorViewModel<QueryParameter>(QueryParam.Id, x => x.Value.Convert<int?>(),
                        (p, val) => p.Value = val)
                    {
                        IsEnabled = true,
                        Title = Title
                    };
                    break;
                case DataType.Bool:
                    editor = new CheckboxEditorViewModel<QueryParameter>(QueryParam.Id, x => x.Value.Convert<bool?>(),
                        (p, val) => p.Value = val)
                    {
                        IsEnabled = true,
                        Title = Title
                    };
                    break;
                // Float and Currency both edit as decimal?, and Date, Time and DateTime below all
                // share one DateTime? editor.
                case DataType.Float:
                case DataType.Currency:
                    editor = new DecimalEditorViewModel<QueryParameter>(QueryParam.Id, x => x.Value.Convert<decimal?>(),
                        (p, val) => p.Value = val)
                    {
                        IsEnabled = true,
                        Title = Title
                    };
                    break;
                case DataType.Date:
                case DataType.Time:
                case DataType.DateTime:
                    editor = new DateTimeEditorViewModel<QueryParameter>(QueryParam.Id, x => x.Value.Convert<DateTime?>(),
                        (p, val) => p.Value = val)
                    {
                        IsEnabled = true,
                        Title = Title
                    };
                    break;
                default:
                    if (Options != null)
                    {
                        // The combo box shows each option's Text, and the selected option is the
                        // first whose Value string equals Value.ToString(). It stores the selected
                        // option's Value, or the typed text when nothing is selected, so typing
                        // "abc" with no match stores "abc".
                        editor = new ComboboxEditorSimpleViewModel<QueryParameter, ListBoxTextItem<string>>(QueryParam.Id, "Text",
                            Options,
                            x => Options.Where(y => y.Value == x.Value?.ToString()).FirstOrDefault(),
                            (p, val, text) => p.Value = val?.Value ?? text)
                        {
                            IsEnabled = true,
                            Title = Title
                        };
                    }

                    // Without Options the text editor is the fallback and stores Value as a
                    // string, so every path yields an editor.
                    if (editor == null)
                    {
                        editor = new TextEditorViewModel<QueryParameter>(QueryParam.Id, x => x.Value?.ToString(),
                            (p, val) => p.Value = val)
                        {
                            IsEnabled = true,
                            Title = Title
                        };
                    }
                    break;
            }

            if (editor != null)
            {
                // Every editor is made full width and required, then loaded with this parameter
                // after its initializer has set IsEnabled and Title.
                editor.FullWidth = true;
                editor.IsRequired = true;
                editor.Load(this);
            }
            return editor;
        }
    }
}
