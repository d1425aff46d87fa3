/*
 * Interfaces for inventory items: single items carry optional GPS coordinates and groups carry a
 * geometry string. Two internal interfaces expose what history needs from records.
 */
using System;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Interfaces
{
    /// <summary>
    /// Defines general properties for single inventory items
    /// </summary>
    public interface IInventoryItemSingle
    {
        decimal? GpsLatitude { get; set; }
        decimal? GpsLongitude { get; set; }
        decimal? GpsHeight { get; set; }
    }

    /// <summary>
    /// Defines general properties for group inventory items
    /// </summary>
    public interface IInventoryItemGroup
    {
        string GroupGeometry { get; set; }
    }

    internal interface IInventoryItemHistoryLookup
    {
        string GetHistoryValue();
    }

    /// <summary>
    /// Links a related record to its inventory item by guid and gives its own record state and
    /// entity type.
    /// </summary>
    internal interface IInventoryItemHistoryMember
    {
        Guid Guid { get; }
        Guid InventoryItemGuid { get; }
        RecordStates RecordState { get; }
        EntityType EntityType { get; }
    }
}
