/*
 * Settings that steer extraction: whether keys are hidden, whether repeated table references
 * become aliases, which entity types are taken, which SQL formats quote names and give the default
 * schema, and whether types sharing one table are split by discriminator.
 */
using System;
using System.Collections.Generic;
using EntityFramework.Metadata;
using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.EntityFramework
{
    public class DbContextModelExtractorOptions
    {
        /// <summary>
        /// Should primary keys be hidden. Default is true.
        /// </summary>
        public bool HidePrimaryKeys { get; set; } = true;

        /// <summary>
        /// Add tables as aliases, when they are used in multiple times. Default is true.
        /// </summary>
        public bool SplitTablesOnMultiReference { get; set; } = true;

        /// <summary>
        /// Filters to apply before adding entity type.
        /// </summary>
        public IReadOnlyList<Func<IEntityMap, bool>> Filters => _filters;

        /// <summary>
        /// Filters run in the order they were added, and a type is taken only when every one
        /// returns true.
        /// </summary>
        private List<Func<IEntityMap, bool>> _filters = new List<Func<IEntityMap, bool>>();

        /// <summary>
        /// Add entity type to be filtered before adding to the model.
        /// If the entityType is matched in all filters, it will be added to the model.
        /// </summary>
        /// <param name="filter"></param>
        public void AddFilter(Func<IEntityMap, bool> filter) => _filters.Add(filter);

        /// <summary>
        /// Any specific SQL formats, if missing the default formats will be used.
        /// </summary>
        public SqlFormats SqlFormats { get; set; } = SqlFormats.Default;

        /// <summary>
        /// If true, each entity type will be main table (not alias).
        /// This is convenient for TablePerHierarchy (Single Table Inheritance) mode.
        /// </summary>
        public bool TablePerHierarchy { get; set; }
    }
}
