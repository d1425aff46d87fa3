/*
 * Describes one grid column and turns that description into a Syncfusion grid column and into
 * database query parts. The constructor attaches a PropertyChanged handler first, then sets the
 * table, column name, value path and localized title, so the handler can derive the query alias
 * and later push visibility and header changes to a column that is already built. GridColumn is
 * built lazily by GetGridColumn from the property values at that moment, then cached. Only
 * SetDisplayType, through SetMappingPrefix, discards the cached column so that the next read
 * rebuilds it. GetQueryOptions and GetPropertyInfo both switch on DatabaseTable, which maps each
 * table to its database table name and to the DTO type whose properties are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using iSiMAN5.App.Controls.Syncfusion;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls
{
    /// <summary>
    /// Column description
    /// </summary>
    public class TableColumn : NotifyPropertyChangedBase, IDataItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="columnName">Database column name</param>
        /// <param name="table">Syncfusion table type</param>
        /// <param name="setTitle">Use the constructor parameter to localize the title</param>
        /// <param name="titleKey">Parameter for localization</param>
        public TableColumn(string columnName, Tables table = Tables.InventoryItem, bool setTitle = true, string titleKey = null)
        {            
            // The handler must be attached before the assignments at the end of the constructor.
            // Otherwise setting DatabaseColumnName would not derive DatabaseAlias, and that alias
            // would stay null in GetQueryOptions.
            PropertyChanged += (o, e) =>
                               {
                                   if (e.PropertyName == nameof(IsEnabled))
                                   {
                                       // GridColumnCreated is checked instead of reading
                                       // GridColumn, because reading GridColumn would build the
                                       // column as a side effect just to hide it.
                                       if (GridColumnCreated)
                                       {
                                           GridColumn.IsHidden = !IsEnabled;
                                       }
                                       // The setup event fires on every IsEnabled change,
                                       // including the toggle from ItemSetupClick, whether or not
                                       // a grid column exists yet.
                                       OnSetupChanged();
                                   }
                                   else if (e.PropertyName == nameof(Title))
                                   {
                                       // Title is pushed to an existing header directly, because
                                       // the cached grid column is not rebuilt when Title changes.
                                       if (GridColumnCreated)
                                       {
                                           GridColumn.HeaderText = Title;
                                       }
                                   }
                                   else if (e.PropertyName == nameof(ColumnType))
                                   {
                                       // Each column type gets a matching filter editor and row
                                       // condition. These values are read only when GetGridColumn
                                       // builds the column, so ColumnType must be set before the
                                       // first GridColumn read to affect filtering. The default
                                       // type Text never raises this event, but the field defaults
                                       // (TextBox and Contains) already match the Text branch.
                                       if (ColumnType == ColumnTypes.Int || ColumnType == ColumnTypes.Decimal)
                                       {
                                           FilterEditorType = FilterEditorTypes.Numeric;
                                           FilterRowCondition = FilterRowCondition.Equals;                                           
                                       }
                                       else if (ColumnType == ColumnTypes.Bool)
                                       {
                                           FilterEditorType = FilterEditorTypes.CheckBox;
                                           FilterRowCondition = FilterRowCondition.Equals;
                                       }
                                       else if (ColumnType == ColumnTypes.DropDown)
                                       {
                                           FilterEditorType = FilterEditorTypes.MultiSelectComboBox;
                                           FilterRowCondition = FilterRowCondition.Contains;
                                       }
                                       else if (ColumnType == ColumnTypes.DateTime)
                                       {
                                           FilterEditorType = FilterEditorTypes.DateTime;
                                           FilterRowCondition = FilterRowCondition.Equals;
                                       }
                                       else
                                       {
                                           FilterEditorType = FilterEditorTypes.TextBox;
                                           FilterRowCondition = FilterRowCondition.Contains;
                                       }
                                   }
                                   else if (e.PropertyName == nameof(DatabaseColumnName))
                                   {
                                       // Level columns are renamed to a "Guid_" column, and their
                                       // alias gets a "Level_" prefix, both built from the part
                                       // that Tail returns for "_".
                                       if (DatabaseTable == Tables.Level)
                                       {
                                           string level = DatabaseColumnName.Tail("_");
                                           // This assignment raises DatabaseColumnName again and
                                           // re-enters this branch. The setter's equality check
                                           // ends the repetition once the rebuilt name matches the
                                           // current one.
                                           DatabaseColumnName = "Guid_" + level;
                                           DatabaseAlias = "Level_" + level;
                                       }
                                       else
                                       {
                                           // For every table other than Level, the query alias is
                                           // the column name itself, for example "Height" gives
                                           // the alias "Height".
                                           DatabaseAlias = DatabaseColumnName;
                                       }
                                   }
                               };
            // The table is set before the column name so that the handler's Level check sees the
            // final table. InventoryItem is the enum default, so for that table this assignment
            // raises no event.
            DatabaseTable = table;            
            // _columnName keeps the name as passed in, while DatabaseColumnName may be rewritten
            // by the handler for Level columns. Id is built from the former.
            DatabaseColumnName = _columnName = columnName;
            // Project values are read through the row's Project property: column "Name" on
            // Tables.Project gives ValueName "Project.Name". For Level columns this reads the name
            // after the handler has rewritten it to the "Guid_" form.
            ValueName = DatabaseTable == Tables.Project ? $"{nameof(InventoryItemTableDto.Project)}.{DatabaseColumnName}" : DatabaseColumnName;
            if (setTitle)
            {
                // An empty or null titleKey falls back to the column name as the localization key.
                // Localize is given this column and the name of Title as the property to fill.
                TitleKey = string.IsNullOrEmpty(titleKey) ? columnName : titleKey;
                LocalizationHelper.Localize(this, TitleKey, nameof(Title));
            }
        }
        /// <summary>
        /// Database or specific type
        /// </summary>
        public enum Tables
        {
            InventoryItem,
            Project,
            Level,
            Udf,
            TreeWork,
            Pathogen,
            GroupPlantSpecies,
            Attachment,
            /// <summary>
            /// None maps to an empty table name and to no DTO property. Udf and Attachment have
            /// table names but also resolve no property info.
            /// </summary>
            None,
        }
        /// <summary>
        /// Column identifier
        /// </summary>
        public string Id
        {
            get
            { 
                // Without an explicit Id, the enum name and the original column name are joined:
                // Tables.Project with "Name" gives "Project_Name".
                return _id ?? (DatabaseTable + "_" + _columnName);
            }
            set
            {
                // string.Equals accepts nulls on both sides, so assigning null over null raises no
                // change.
                if (string.Equals(_id, value))
                { 
                    return;
                }
                _id = value;
                OnPropertyChanged();
            }
        }
        private string _id;
        /// <summary>
        /// TitleKey holds the key used for localization and stays null when setTitle is false.
        /// </summary>
        internal string TitleKey { get; }
        /// <summary>
        /// Specidifes the origin
        /// </summary>
        public Tables DatabaseTable
        {
            get
            {
                return _databaseTable;
            }
            // The table is set only by the constructor. Id, both property infos and IsQueryColumn
            // all depend on it, so each is notified.
            private set
            {
                if (_databaseTable == value)
                { 
                    return;
                }
                _databaseTable = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(ValuePropertyInfo));
                OnPropertyChanged(nameof(DisplayPropertyInfo));
                OnPropertyChanged(nameof(IsQueryColumn));
                OnPropertyChanged();
            }
        }
        private Tables _databaseTable;

        /// <summary>
        /// Column name in the database
        /// </summary>
        public string DatabaseColumnName
        {
            get
            { 
                return _databaseColumnName;
            }
            // Setting this from outside also recomputes DatabaseAlias through the constructor's
            // handler, including the Level rewrite.
            set
            {
                if (string.Equals(_databaseColumnName, value))
                { 
                    return;
                }
                _databaseColumnName = value;
                OnPropertyChanged();
            }
        }
        private string _databaseColumnName;
        /// <summary>
        /// Alias used in database query
        /// </summary>
        public string DatabaseAlias
        {
            get
            { 
                return _databaseAlias;
            }
            // The alias has a private setter and is only assigned by the DatabaseColumnName
            // handler, so it always follows the current column name.
            private set
            {
                if (string.Equals(_databaseAlias, value))
                { 
                    return;
                }
                _databaseAlias = value;
                OnPropertyChanged();
            }
        }
        private string _databaseAlias;

        /// <summary>
        /// Keeping the constructor's original name keeps Id stable when DatabaseColumnName is
        /// rewritten.
        /// </summary>
        private readonly string _columnName;
        /// <summary>
        /// Property name from <see cref="DatabaseTable"/>
        /// </summary>
        public string ValueName
        {
            get
            {
                return _valueName;
            }
            // Changing ValueName notifies the dependent members, but it does not clear the cached
            // property infos, the grid column or the sort comparer. Bindings that re-read them get
            // the instances already cached.
            set
            {
                if (string.Equals(_valueName, value))
                { 
                    return;
                }
                _valueName = value;                               
                OnPropertyChanged(nameof(ValuePropertyInfo));                 
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(DisplayPropertyInfo));
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(GridSortComparer));
                OnPropertyChanged();                
            }
        }
        private string _valueName;

        public PropertyInfo ValuePropertyInfo
        {
            get
            {
                // The lookup result is cached only when it is not null. For tables that resolve no
                // property, the lookup runs again on every read and keeps returning null.
                if (_valuePropertyInfo == null)
                { 
                    _valuePropertyInfo = GetPropertyInfo(ValueName);
                }
                return _valuePropertyInfo;
            }
        }
        private PropertyInfo _valuePropertyInfo;

        private string _displayName;
        /// <summary>
        /// Property name from <see cref="DatabaseTable"/>
        /// </summary>
        public string DisplayName
        {
            get
            {
                // DisplayName falls back to ValueName until it is set, so the grid maps to the
                // value path by default. That fallback is also the base of the mapping name and of
                // the sort comparer's property name.
                return _displayName ?? ValueName;
            }
            set
            {
                if (string.Equals(_displayName, value))
                { 
                    return;
                }
                _displayName = value;                                
                OnPropertyChanged(nameof(DisplayPropertyInfo));                                
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(GridSortComparer));
                OnPropertyChanged();
            }
        }

        private PropertyInfo _displayPropertyInfo;
        public PropertyInfo DisplayPropertyInfo
        {
            get
            {
                if (_displayPropertyInfo == null)
                { 
                    // The display property is resolved against the same DTO type as the value
                    // property, with the same per-table name handling in GetPropertyInfo.
                    _displayPropertyInfo = GetPropertyInfo(DisplayName);
                }
                return _displayPropertyInfo;
            }
        }
        /// <summary>
        /// Localized title
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            // The handler copies a new Title into the header of an already built column. The
            // GridColumn notifications below do not rebuild it.
            set
            {
                if (string.Equals(_title, value))
                { 
                    return;
                }
                _title = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }
        private string _title;
        /// <summary>
        /// Is the column visible and should it be included in the query
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            // Enabling a column shows it and also makes it a query column unless its table is
            // Project. ItemSetupClick flips this flag.
            set
            {
                if (_isEnabled == value)
                { 
                    return;
                }
                _isEnabled = value;
                OnPropertyChanged(nameof(IsQueryColumn));
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }
        private bool _isEnabled;
        /// <summary>
        /// Does column appear in setup
        /// </summary>
        public bool IsConfigurable
        {
            get
            {
                return _isConfigurable;
            }
            set
            {
                if (_isConfigurable == value)
                { 
                    return;
                }
                _isConfigurable = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Signal that column change is shown in tool bar
        /// </summary>
        public event EventHandler SetupChanged;

        /// <summary>
        /// The event is raised with a null sender, so listeners cannot tell from the sender which
        /// column changed.
        /// </summary>
        internal void OnSetupChanged()
        {
            SetupChanged?.Invoke(null, new EventArgs());
        }
        /// <summary>
        /// Columns appear in setup unless a caller sets this to false.
        /// </summary>
        private bool _isConfigurable = true;


        /// <summary>
        /// Column is always in result
        /// </summary>
        public bool IsAlwaysInResult
        {
            get
            {
                return _isAlwaysInResult;
            }
            set
            {
                if (_isAlwaysInResult == value)
                { 
                    return;
                }
                _isAlwaysInResult = value;
                // IsQueryColumn is true for any table except Project when either IsAlwaysInResult
                // or IsEnabled is set. Project columns therefore never yield query options, even
                // when visible.
                OnPropertyChanged(nameof(IsQueryColumn));
                OnPropertyChanged();
            }
        }
        private bool _isAlwaysInResult;
        /// <summary>
        /// Specifies if column have to be included in query
        /// </summary>
        public bool IsQueryColumn => DatabaseTable != Tables.Project && (IsAlwaysInResult || IsEnabled);
        /// <summary>
        /// Changes the setup of the column
        /// </summary>

        public void ItemSetupClick() => IsEnabled = !IsEnabled;

        /// <summary>
        /// The group is compared with Equals, so an equal group instance raises no change.
        /// </summary>
        private TableColumnGroup _group;
        public TableColumnGroup Group
        {
            get
            { 
                return _group;
            }
            set
            {
                if (Equals(_group, value))
                { 
                    return;
                }
                _group = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Generated column
        /// </summary>
        public GridColumn GridColumn
        {
            get
            {
                // The first read builds the column from the current settings. Later reads return
                // the same instance until SetMappingPrefix clears it.
                if (!GridColumnCreated)
                {
                    _gridColumn = GetGridColumn();
                }
                return _gridColumn;
            }
        }
        /// <summary>
        /// GridColumnCreated lets callers and the handler test for a built column without
        /// triggering its creation.
        /// </summary>
        public bool GridColumnCreated => _gridColumn != null;
        private GridColumn _gridColumn;
        /// <summary>
        /// Comparer for table sorting
        /// </summary>
        public SortComparer GridSortComparer
        {
            get
            {
                // The Syncfusion comparer is built on the first read after SortComparer is set,
                // using DisplayName without any mapping prefix. After that it is reused, and it
                // stays null while SortComparer is null.
                if (SortComparer != null && _gridSortComparer == null)
                {
                    _gridSortComparer = new SortComparer
                                        {
                                            PropertyName = DisplayName,
                                            Comparer = SortComparer
                                        };
                }
                return _gridSortComparer;
            }
        }
        private SortComparer _gridSortComparer;
        /// <summary>
        /// Specific comparer for sorting
        /// </summary>
        public IComparer<object> SortComparer
        {
            get
            { 
                return _sortComparer;
            }
            set
            {
                // The setter compares against the property value, which is the same as the field,
                // then notifies GridSortComparer, whose cached wrapper is not cleared here.
                if (Equals(SortComparer, value))
                { 
                    return;
                }
                _sortComparer = value;
                OnPropertyChanged(nameof(GridSortComparer));
                OnPropertyChanged();
            }
        }
        private IComparer<object> _sortComparer;

        private bool _defaultSorting;
        /// <summary>
        /// DefaultSorting is only stored and notified. GetGridColumn does not read it.
        /// </summary>
        public bool DefaultSorting
        {
            get
            {
                return _defaultSorting;
            }
            set
            {
                if (_defaultSorting == value)
                { 
                    return;
                }
                _defaultSorting = value;
                OnPropertyChanged(nameof(DefaultSorting));
            }
        }

        private ColumnTypes _columnType;
        public ColumnTypes ColumnType
        {
            get
            { 
                return _columnType;
            }
            set
            {
                if (_columnType == value)
                { 
                    return;
                }
                // A type change after the column is built does not change the built column's
                // class. The handler still updates the filter settings.
                _columnType = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private FilterEditorTypes _filterEditorType;
        public FilterEditorTypes FilterEditorType
        {
            get
            { 
                return _filterEditorType;
            }
            set
            {
                if (_filterEditorType == value)
                { 
                    return;
                }
                _filterEditorType = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(FilterEditorType));
            }
        }

        /// <summary>
        /// Contains is the starting condition, which matches the Text column type that a new column
        /// has by default.
        /// </summary>
        private FilterRowCondition _filterRowCondition = FilterRowCondition.Contains;
        public FilterRowCondition FilterRowCondition
        {
            get
            { 
                return _filterRowCondition;
            }
            set
            {
                if (_filterRowCondition == value)
                { 
                    return;
                }
                _filterRowCondition = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(FilterRowCondition));
            }
        }

        /// <summary>
        /// DropDownItems and the other drop-down settings below are read only by the DropDown
        /// branch of GetGridColumn, and only at build time.
        /// </summary>
        private IEnumerable _dropDownItems;
        public IEnumerable DropDownItems
        {
            get
            {
                return _dropDownItems;
            }
            set
            {
                if (Equals(_dropDownItems, value))
                { 
                    return;
                }
                _dropDownItems = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private IItemsSourceSelector _dropDownItemsSourceSelector;
        public IItemsSourceSelector DropDownItemsSourceSelector
        {
            get
            { 
                return _dropDownItemsSourceSelector;
            }
            set
            {
                if (Equals(_dropDownItemsSourceSelector, value))
                { 
                    return;
                }
                _dropDownItemsSourceSelector = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private string _dropDownDisplayMemberPath;
        public string DropDownDisplayMemberPath
        {
            get
            {
                return _dropDownDisplayMemberPath;
            }
            set
            {
                if (_dropDownDisplayMemberPath == value)
                { 
                    return;
                }
                _dropDownDisplayMemberPath = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private string _dropDownValueMemberPath;
        public string DropDownValueMemberPath
        {
            get
            { 
                return _dropDownValueMemberPath;
            }
            set
            {
                if (_dropDownValueMemberPath == value)
                { 
                    return;
                }
                _dropDownValueMemberPath = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private GridDropDownColumn.EditorModes _dropDownEditorMode;
        public GridDropDownColumn.EditorModes DropDownEditorMode
        {
            get
            {
                return _dropDownEditorMode;
            }
            set
            {
                if (_dropDownEditorMode == value)
                { 
                    return;
                }
                _dropDownEditorMode = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(DropDownEditorMode));
            }
        }

        /// <summary>
        /// This delegate is handed unchanged to the drop-down column's AddItemIfMissing, so its
        /// signature must stay what the grid expects.
        /// </summary>
        private Func<string, IList, object> _dropDownAddItemIfMissing;
        public Func<string, IList, object> DropDownAddItemIfMissing
        {
            get
            { 
                return _dropDownAddItemIfMissing;
            }
            set
            {
                if (Equals(_dropDownAddItemIfMissing, value))
                { 
                    return;
                }
                _dropDownAddItemIfMissing = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null leaves the grid's own alignment in place, because GetGridColumn applies only a
        /// value that is set.
        /// </summary>
        private TextAlignment? _textAlignment;
        public TextAlignment? TextAlignment
        {
            get
            { 
                return _textAlignment;
            }
            set
            {
                if (_textAlignment == value)
                { 
                    return;
                }
                _textAlignment = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null keeps the grid's default width. A value is copied to the column only when the
        /// column is built.
        /// </summary>
        private double? _width;
        public double? Width
        {
            get
            { 
                return _width;
            }
            set
            {
                if (_width == value)
                { 
                    return;
                }
                _width = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cells are editable by default. The flag is copied to the grid column when it is built.
        /// </summary>
        private bool _allowEditing = true;
        public bool AllowEditing
        {
            get
            {
                return _allowEditing;
            }
            set
            {
                if (_allowEditing == value)
                { 
                    return;
                }
                _allowEditing = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged();
            }
        }

        private ProjectUdfSettingsDto _projectUdfSettings;
        public ProjectUdfSettingsDto ProjectUdfSettings
        {
            get
            { 
                return _projectUdfSettings;
            }
            set
            {
                if (Equals(_projectUdfSettings, value))
                { 
                    return;
                }
                _projectUdfSettings = value;
                OnPropertyChanged();
            }
        }

        private LevelSettingsDto _levelSettings;
        public LevelSettingsDto LevelSettings
        {
            get
            { 
                return _levelSettings;
            }
            set
            {
                if (Equals(_levelSettings, value))
                { 
                    return;
                }
                _levelSettings = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Maps each table to its database table name, for example Tables.TreeWork gives "D_Work".
        /// None falls to the empty string.
        /// </summary>
        public static string GetTableName(Tables table)
        {
            switch (table)
            {
                case Tables.InventoryItem:
                    return "D_InventoryItem";
                case Tables.Project:
                    return "D_Project";
                case Tables.Level:
                    return "D_Level";
                case Tables.Udf:
                    return "D_UdfData";
                case Tables.TreeWork:
                    return "D_Work";
                case Tables.Pathogen:
                    return "D_TreePathogen";
                case Tables.GroupPlantSpecies:
                    return "D_InventoryItemGroupSpecies";
                case Tables.Attachment:
                    return "D_Attachment";
                default:
                    return string.Empty;
            }
        }

        public (string table, string column, string alias) GetQueryOptions()
        {
            // An enabled InventoryItem column "Height" gives ("D_InventoryItem", "Height",
            // "Height"). A column that is not a query column gives three nulls, so callers must
            // test for null.
            return IsQueryColumn ? ( GetTableName(DatabaseTable), DatabaseColumnName, DatabaseAlias) : (null, null, null);
        }

        /// <summary>
        /// Sets the mapping prefix of detail columns according to the display type
        /// </summary>
        public void SetDisplayType(DisplayTypes displayType)
        {
            // default(DisplayTypes) is the enum's zero value. Only that value adds prefixes, and
            // every other display type clears them.
            bool isDefaultType = displayType == default(DisplayTypes);
            switch (DatabaseTable)
            {
                case Tables.TreeWork:
                    // In the default display type, a TreeWork column maps through the row's "Work"
                    // member, so DisplayName "Date" becomes "Work.Date". Tables not listed here
                    // keep their current prefix.
                    SetMappingPrefix(isDefaultType ? "Work" : null);
                    break;
                case Tables.Pathogen:
                    SetMappingPrefix(isDefaultType ? "Pathogen" : null);
                    break;
                case Tables.GroupPlantSpecies:
                    SetMappingPrefix(isDefaultType ? "GroupPlantSpecies" : null);
                    break;
            }
        }

        /// <summary>
        /// Picks the Syncfusion column class from ColumnType, then applies the shared settings.
        /// Every value is read once at this point, so later changes reach the grid only through the
        /// handler or a rebuild.
        /// </summary>
        private GridColumn GetGridColumn()
        {
            GridColumn col;
            switch (ColumnType)
            {
                case ColumnTypes.Int:
                    // Int columns show no decimals and accept empty cells.
                    col = new GridNumericColumn { NumberDecimalDigits = 0, AllowNullValue = true };
                    break;
                case ColumnTypes.Decimal:
                    // Decimal columns use NumberDecimalDigits, which is 2 by default.
                    col = new GridNumericColumn { NumberDecimalDigits = NumberDecimalDigits, AllowNullValue = true };
                    break;
                case ColumnTypes.Bool:
                    // Check boxes are two-state, so a null value is not offered as a third state.
                    col = new GridCheckBoxColumn { IsThreeState = false };
                    break;
                case ColumnTypes.DropDown:
                {
                    // The drop-down popup shows a single text column headed by the title and
                    // mapped to the display member.
                    Columns cols = new Columns
                                   {
                                       new GridTextColumn
                                       {
                                           HeaderText = Title,
                                           MappingName = DropDownDisplayMemberPath
                                       }
                                   };

                    // Without a display member, the popup column binds to each item itself through
                    // the "." path, so lists of plain values still show text.
                    if (string.IsNullOrEmpty(DropDownDisplayMemberPath))
                    { 
                        cols[0].UseBindingValue = true;
                        cols[0].ValueBinding = new System.Windows.Data.Binding(".");
                    }

                    // Grouping and sorting use the displayed text instead of the stored value. The
                    // popup columns are not generated automatically, because cols defines them.
                    col = new GridDropDownColumn
                          {
                              ItemsSource = DropDownItems,
                              ItemsSourceSelector = DropDownItemsSourceSelector,
                              DisplayMember = DropDownDisplayMemberPath,
                              ValueMember = DropDownValueMemberPath,
                              GroupMode = DataReflectionMode.Display,
                              SortMode = DataReflectionMode.Display,
                              AutoGenerateColumns = false,
                              AllowAutoComplete = true,
                              GridColumnSizer = GridLengthUnitType.Star,
                              AllowNullInput = true,
                              IsAutoPopupSize = false,
                              AllowIncrementalFiltering = true,
                              Columns = cols,
                              EditorMode = DropDownEditorMode,
                              AddItemIfMissing = DropDownAddItemIfMissing,
                              AllowSpinOnMouseWheel = false
                          };
                    break;
                }
                case ColumnTypes.DateTime:
                    col = new GridDateTimeColumn { AllowNullValue = true };
                    break;
                default:
                    col = new GridTextColumn();
                    break;
            }

            // Alignment and width are applied only when set, so unset values keep the grid
            // defaults.
            if (TextAlignment.HasValue)
            { 
                col.TextAlignment = TextAlignment.Value;
            }
            if (Width.HasValue)
            { 
                col.Width = Width.Value;
            }
            col.AllowEditing = AllowEditing;
            col.UseBindingValue = UseBinding;
            col.IsHidden = !IsEnabled;
            // MappingName joins the prefix and DisplayName with a dot, for example prefix
            // "Pathogen" and "Name" give "Pathogen.Name". An empty or null prefix leaves
            // DisplayName alone.
            col.MappingName = string.IsNullOrEmpty(_mappingPrefix) ? DisplayName : _mappingPrefix + "." + DisplayName;
            col.HeaderText = Title;
            col.FilterRowCondition = FilterRowCondition;
            col.ImmediateUpdateColumnFilter = true;
            // The enum member's name is passed as the filter editor key, so renaming a
            // FilterEditorTypes member changes which editor the grid looks up.
            col.FilterRowEditorType = FilterEditorType.ToString();

            return col;
        }

        /// <summary>
        /// The cached column is dropped only when the prefix really changes, so repeated
        /// SetDisplayType calls with the same type keep the existing instance.
        /// </summary>
        private void SetMappingPrefix(string prefix)
        {
            if (_mappingPrefix != prefix)
            {
                _mappingPrefix = prefix;
                _gridColumn = null;
            }
        }

        /// <summary>
        /// The prefix is null until SetDisplayType sets it, and only TreeWork, Pathogen and
        /// GroupPlantSpecies columns ever receive one.
        /// </summary>
        private string _mappingPrefix;

        /// <summary>
        /// Resolves a property path on the DTO type for the column's table. Tables without a case
        /// return null, which the property info getters then return too.
        /// </summary>
        private PropertyInfo GetPropertyInfo(string propertyName)
        {
            switch (DatabaseTable)
            {
                case Tables.InventoryItem:
                    return typeof(InventoryItemTableDto).GetPropertyInfo(propertyName);
                case Tables.Project:
                    // The "Project." part that the constructor adds is removed first, so
                    // "Project.Name" is looked up as "Name" on ProjectDto.
                    return typeof(ProjectDto).GetPropertyInfo(propertyName.Replace("Project.", ""));
                case Tables.Level:
                    // Level lookups use only the part that Tail returns for "." from the given
                    // name.
                    return typeof(LevelDto).GetPropertyInfo(propertyName.Tail("."));
                case Tables.TreeWork:
                    return typeof(WorkTableDto).GetPropertyInfo(propertyName);
                case Tables.Pathogen:
                    return typeof(PathogenTableDto).GetPropertyInfo(propertyName);
                case Tables.GroupPlantSpecies:
                    return typeof(GroupPlantSpeciesTableDto).GetPropertyInfo(propertyName);
                // Udf, Attachment and None all end here.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Prepaires header column column for filter/grouping/sorting
        /// </summary>
        public enum ColumnTypes { Text, Int, Decimal, Bool, DropDown, DateTime }
        /// <summary>
        /// Specifies the type of filter editor for the toolbar
        /// </summary>
        public enum FilterEditorTypes
        {
            TextBox,
            Numeric,
            /// <summary>
            /// ComboBox is never chosen by the ColumnType handler. It takes effect only when
            /// FilterEditorType is set to it directly.
            /// </summary>
            ComboBox,
            MultiSelectComboBox,
            CheckBox,
            DateTime
        };

        /// <summary>
        /// Copied to the grid column's UseBindingValue when the column is built.
        /// </summary>
        private bool _useBinding;
        public bool UseBinding
        {
            get
            { 
                return _useBinding;
            }
            set
            {
                if (_useBinding == value)
                { 
                    return;
                }
                _useBinding = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(UseBinding));
            }
        }

        /// <summary>
        /// GridColumn is not notified here, because GetGridColumn does not read IsRequired.
        /// </summary>
        private bool _isRequired;
        public bool IsRequired
        {
            get
            { 
                return _isRequired;
            }
            set
            {
                if (_isRequired == value)
                { 
                    return;
                }
                _isRequired = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The delegate receives a row DTO and a value and returns a validity flag with a message.
        /// It is only stored and notified here.
        /// </summary>
        private Func<InventoryItemTableDto, object, (bool IsValid, string Message)> _validationFunction;
        public Func<InventoryItemTableDto, object, (bool IsValid, string Message)> ValidationFunction
        {
            get
            {
                return _validationFunction;
            }
            set
            {
                if (Equals(_validationFunction, value))
                { 
                    return;
                }
                _validationFunction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only Decimal columns read this value. Int columns always use zero digits.
        /// </summary>
        private int _numberDecimalDigits = 2;
        public int NumberDecimalDigits
        {
            get
            { 
                return _numberDecimalDigits;
            }
            set
            {
                if (_numberDecimalDigits == value)
                { 
                    return;
                }
                _numberDecimalDigits = value;
                OnPropertyChanged(nameof(GridColumn));
                OnPropertyChanged(nameof(GridColumnCreated));
                OnPropertyChanged(nameof(NumberDecimalDigits));
            }
        }

        public enum RatingUpdateFields
        {
            None,
            DamageDegree,
            TotalResult
        };
        /// <summary>
        /// Starts at None. This and IsRatingColumn raise only their own change, because
        /// GetGridColumn takes nothing from them.
        /// </summary>
        private RatingUpdateFields _autoUpdateField = RatingUpdateFields.None;
        public RatingUpdateFields AutoUpdateField
        {
            get
            { 
                return _autoUpdateField;
            }
            set
            {
                if (_autoUpdateField == value)
                { 
                    return;
                }
                _autoUpdateField = value;
                OnPropertyChanged();
            }
        }

        private bool _isRatingColumn;
        public bool IsRatingColumn
        {
            get
            { 
                return _isRatingColumn;
            }
            set
            {
                if (_isRatingColumn == value)
                { 
                    return;
                }
                _isRatingColumn = value;
                OnPropertyChanged();
            }
        }
    }
}
