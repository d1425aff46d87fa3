/*
 * Describes one selectable database column as a bindable item for lists and combo boxes, pairing
 * its table and column with a title and the alias used in queries. Constructors take a table and
 * column plus an optional source column whose settings are copied, clone another DataItem, or take
 * only a column name. Id, DatabaseAlias and the display texts are computed on read from the stored
 * fields, so each setter raises change notifications for every property derived from it.
 * GetQueryOptions hands the table name, column and alias to query building.
 */
using System;
using System.Collections;
using System.Reflection;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;

namespace iSiMAN5.App.Model
{
    internal class DataItem : NotifyPropertyChangedBase, IComboboxItem, IDataItem
    {
        /// <summary>
        /// Title may be null here, since callers can set or localize it afterward. gridColumn is
        /// the only source for the get-only drop-down, type and reflection settings, which can be
        /// set nowhere but a constructor.
        /// </summary>
        public DataItem(TableColumn.Tables table, string columnName, string title = null, IDataItem gridColumn = null)
        {
            DatabaseTable = table;
            DatabaseColumnName = columnName;
            Title = title;

            if (gridColumn != null)
            {
                DropDownItems = gridColumn.DropDownItems;
                DropDownDisplayMemberPath = gridColumn.DropDownDisplayMemberPath;
                ColumnType = gridColumn.ColumnType;
                ValuePropertyInfo = gridColumn.ValuePropertyInfo;
                DisplayPropertyInfo = gridColumn.DisplayPropertyInfo;
                Id = gridColumn.Id;
                DatabaseAlias = gridColumn.DatabaseAlias;
                IsRatingColumn = gridColumn.IsRatingColumn;
            }
        }

        /// <summary>
        /// Copies the table, column, title and the drop-down, type, reflection and rating settings;
        /// IsEnabled and TableTitle start at their defaults.
        /// </summary>
        public DataItem(DataItem dataItem)
        {
            DatabaseTable = dataItem.DatabaseTable;
            DatabaseColumnName = dataItem.DatabaseColumnName;
            Title = dataItem.Title;
            DropDownItems = dataItem.DropDownItems;
            DropDownDisplayMemberPath = dataItem.DropDownDisplayMemberPath;
            ColumnType = dataItem.ColumnType;
            ValuePropertyInfo = dataItem.ValuePropertyInfo;
            DisplayPropertyInfo = dataItem.DisplayPropertyInfo;
            IsRatingColumn = dataItem.IsRatingColumn;
            Id = dataItem._id;
            DatabaseAlias = dataItem._databaseAlias;
        }

        /// <summary>
        /// The table stays None, so Id and DatabaseAlias both equal the column name and
        /// GetQueryOptions returns a null table name.
        /// </summary>
        public DataItem(string columnName)
        {
            DatabaseColumnName = columnName;
            Title = columnName;
        }

        public DataItem(string columnName, string title)
        {
            DatabaseColumnName = columnName;
            Title = title;
        }

        public string Id
        {
            // With no explicit id, the enum name prefixes the column: table Project and column
            // "Name" give "Project_Name", while table None gives just "Name".
            get => _id ?? (DatabaseTable != TableColumn.Tables.None ? $"{DatabaseTable}_" : "") + DatabaseColumnName;
            private set {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public TableColumn.Tables DatabaseTable
        {
            get => _table;
            private set {
                if (_table == value) return;
                _table = value;
                // Id is computed from the table when no explicit id is set, so bindings on Id are
                // notified too.
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(DatabaseTable));
            }
        }

        public string DatabaseColumnName
        {
            get => _columnName;
            private set {
                if (string.Equals(_columnName, value, StringComparison.Ordinal)) return;
                _columnName = value;
                // Id and DatabaseAlias both fall back to the column name, so both are announced
                // along with it.
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(DatabaseAlias));
                OnPropertyChanged(nameof(DatabaseColumnName));
            }
        }

        public string DatabaseAlias
        {
            // Without an alias copied from a source column, queries use the column name as the
            // alias.
            get => _databaseAlias ?? DatabaseColumnName;
            private set {
                if (string.Equals(_databaseAlias, value, StringComparison.Ordinal)) return;
                _databaseAlias = value;
                OnPropertyChanged(nameof(DatabaseAlias));
            }
        }

        public string Title
        {
            get => _title;
            set {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                // FullTitle, DisplayText, CodeText and DescriptionText all resolve to FullTitle,
                // which reads Title, so each one is notified.
                OnPropertyChanged(nameof(FullTitle));
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Title));
            }
        }

        public string TableTitle
        {
            get => _tableTitle;
            set {
                if (string.Equals(_tableTitle, value, StringComparison.Ordinal)) return;
                _tableTitle = value;
                OnPropertyChanged(nameof(FullTitle));
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(TableTitle));
            }
        }

        public string FullTitle
        {
            // Example: TableTitle "Project" and Title "Height" give "Project: Height"; a null or
            // empty TableTitle leaves just the title.
            get => !string.IsNullOrEmpty(TableTitle) ? $"{TableTitle}: {Title}" : Title;
        }

        public string DisplayText
        {
            get => FullTitle;
        }

        public string CodeText
        {
            get => DisplayText;
        }

        public string DescriptionText
        {
            get => DisplayText;
        }

        /// <summary>
        /// Set only by the constructor with a source column or by the copy constructor; it stays
        /// null otherwise.
        /// </summary>
        public IEnumerable DropDownItems { get; }

        public string DropDownDisplayMemberPath
        {
            get => _dropDownDisplayMemberPath;
            set {
                if (string.Equals(_dropDownDisplayMemberPath, value, StringComparison.Ordinal)) return;
                _dropDownDisplayMemberPath = value;
                OnPropertyChanged(nameof(DropDownDisplayMemberPath));
            }
        }

        /// <summary>
        /// Like DropDownItems, these are filled only from a source column or a copied item and keep
        /// default values otherwise.
        /// </summary>
        public TableColumn.ColumnTypes ColumnType { get; }
        public PropertyInfo ValuePropertyInfo { get; }
        public PropertyInfo DisplayPropertyInfo { get; }

        public bool IsRatingColumn
        {
            get => _isRatingColumn;
            set {
                if (_isRatingColumn == value) return;
                _isRatingColumn = value;
                OnPropertyChanged(nameof(IsRatingColumn));
            }
        }

        /// <summary>
        /// The first element is the table name when a table is set and null otherwise; the second
        /// and third are the column name and the alias, which falls back to the column name.
        /// </summary>
        public (string table, string column, string alias) GetQueryOptions()
            => (DatabaseTable != TableColumn.Tables.None ? TableColumn.GetTableName(DatabaseTable) : null, DatabaseColumnName, DatabaseAlias);

        public void ToggleEnabled() => IsEnabled = !IsEnabled;

        private string _id;
        private bool _isEnabled;
        /// <summary>
        /// None is the default, so items built from a column name alone have no table prefix in Id
        /// and no table name in their query options.
        /// </summary>
        private TableColumn.Tables _table = TableColumn.Tables.None;
        private string _columnName;
        private string _databaseAlias;
        private string _title;
        private string _tableTitle;
        private string _dropDownDisplayMemberPath;
        private bool _isRatingColumn;
    }
}
