/*
 * Describes the context a repository works through. Switches on it shape record-state filtering,
 * change tracking, proxy creation and whether history or the last change is recorded. It also
 * exposes the Entity Framework Database, reports pending changes, builds history text per property
 * and says which properties history skips.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data
{
    /// <summary>
    /// Interface for database contex
    /// </summary>
    public interface IContext : IDisposable
    {
        /// <summary>
        /// Gets or sets current value of RecordStateFilter
        /// </summary>
        RecordStates RecordStateFilterValue { get; set; }

        /// <summary>
        /// Gets or sets whether the RecordStateFilterValue is enabled
        /// </summary>
        bool RecordStateFilterEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the AutoDetectChanges is enabled
        /// </summary>
        bool AutoDetectChangesEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the ProxyCreation is enabled
        /// </summary>
        bool ProxyCreationEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the DoNotSaveHistory is enabled
        /// </summary>
        bool DoNotSaveHistory { get; set; }

        /// <summary>
        /// Gets or sets whether the DoNotSaveLastChange is enabled
        /// </summary>
        bool DoNotSaveLastChange { get; set; }

        /// <summary>
        /// Gets DbContext database
        /// </summary>
        Database Database { get; }

        /// <summary>
        /// Gets whether the context has going to be saved
        /// </summary>
        bool HasChanges();

        /// <summary>
        /// Builds the history text for one property of an entity with the given value; this
        /// interface does not fix the text's format.
        /// </summary>
        string GetHistoryEntry(object entity, string propertyName, object value);

        /// <summary>
        /// Takes only the property name, so whether a property is excluded cannot depend on the
        /// entity or the value.
        /// </summary>
        bool IsExcludedFromHistory(string propertyName);
    }
}
