namespace iSiMAN5.App.Model.Interfaces
{
    using iSiMAN5.App.Controls;
    using System.Collections;
    using System.Reflection;

    /// <summary>
    /// This interface is used for linq queries within the from sections:
    /// 
    /// <example>from item in ((System.Collections.IEnumerable)...)data.OfType&lt;IDataItem>()</example>
    /// <example>select new QueryColumnTable(item.ValuePropertyInfo, item.Id, ((TableColumn)item).Tables.Inventory)</example>
    /// </summary>
    public interface IDataItem
    {
        #region TableColumn specific

        /// <summary>
        /// Identifier for Table column, this should be managed equal across all table columns
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Item is used within column query builder ColumnDataItems?
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// The associated column type for this table column.
        /// </summary>
        TableColumn.ColumnTypes ColumnType { get; }

        /// <summary>
        /// Only filled when column is from dropdown type
        /// </summary>
        IEnumerable DropDownItems { get; }
        #endregion

        /// <summary>
        /// Related PropertyInfo with the value assigned to this item
        /// </summary>
        PropertyInfo ValuePropertyInfo { get; }

        /// <summary>
        /// Possible display property when dropdown is available.
        /// </summary>
        PropertyInfo DisplayPropertyInfo { get; }

        /// <summary>
        /// The display property of the dropdown values in the combobox
        /// </summary>
        string DropDownDisplayMemberPath { get; }

        #region Query Builder Specific

        /// <summary>
        /// Optional parameters when defined this contains the name of the database table column
        /// </summary>
        string DatabaseColumnName { get; }

        /// <summary>
        /// Optional parameters when defined this contains the name of the datbase table alias for shorter queries (instead of full table name)
        /// </summary>
        string DatabaseAlias { get; }

        /// <summary>
        /// The table from the database where this column corresponds to
        /// </summary>
        TableColumn.Tables DatabaseTable { get; }

        /// <summary>
        /// Indicates whether this is a rating column.
        /// </summary>
        bool IsRatingColumn { get; }

        /// <summary>
        /// Method used for query toolset to get connection between selection values and database counter parts.
        /// </summary>
        /// <returns>(Display Key, Table Key, Dto Key)</returns>
        (string table, string column, string alias) GetQueryOptions();
        #endregion
    }
}
