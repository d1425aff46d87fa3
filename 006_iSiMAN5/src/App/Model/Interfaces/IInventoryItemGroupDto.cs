/*
 * Data for a group inventory item: a geometry string plus its per-species entries.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    using iSiMAN5.App.Model.Dto;
    using System.Collections.Generic;

    interface IInventoryItemGroupDto
    {
        string GroupGeometry { get; set; }

        List<InventoryItemGroupSpeciesDto> InventoryItemGroupSpeciesDtos { get; set; }
    }
}
