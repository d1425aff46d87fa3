/*
 * Contract for a lookup table that a grid can show and edit. It holds a title and id, sort
 * settings, cached grid columns and an untyped data list. It can also create a new row, find a row
 * by Guid, and import rows from another lookup table through a repository. Implementers raise
 * property change notices so that bound views update.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    using iSiMAN5.Data.Repositories;
    using Syncfusion.Data;
    using Syncfusion.UI.Xaml.Grid;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// Both sides of ImportData are typed as this interface, so rows can be copied between two
    /// different lookup table implementations without either knowing the other's concrete type.
    /// </summary>
    public interface ILookuptable : INotifyPropertyChanged
    {
        /// <summary>
        /// Title of this lookuptable
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Identifier of lookuptable
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Collection of sorting columns and directions ordered within column that should be sorted.
        /// </summary>
        List<SortComparer> SortComparers { get; }

        /// <summary>
        /// The last column that will be sorted
        /// </summary>
        string SortColumn { get; }

        /// <summary>
        /// Cached columns used for display in the grid.
        /// Note: This is here for performance reason as the initialize of the gridcolumns is rather slow.
        /// </summary>
        ObservableCollection<GridColumn> Columns { get; }

        /// <summary>
        /// Rows are held as a non-generic IList, so callers must cast items to the implementer's
        /// own row type.
        /// </summary>
        IList Data { get; }

        /// <summary>
        /// Returns nothing, so the loaded rows can only be read afterwards through Data.
        /// </summary>
        void LoadDataCache();

        /// <summary>
        /// Returns a new instance of this lookuptable.
        /// </summary>
        /// <returns></returns>
        object GetNew();

        /// <summary>
        /// Import data from list of lookuptable (from clipboard), using repository when it should be added (1) to database (2). Data should be removed afterwards.
        /// </summary>
        /// <param name="source">Lookuptable to import from (from clipboard)</param>
        /// <param name="repo">Data repository used to do a query to database and save data</param>
        void ImportData(ILookuptable source, IRepository repo);

        /// <summary>
        /// Only used to find an item within the data collection
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        object Find(Guid guid);
    }
}
