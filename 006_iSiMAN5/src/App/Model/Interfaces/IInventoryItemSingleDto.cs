/*
 * GPS position of a single inventory item; each coordinate can be null.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    interface IInventoryItemSingleDto
    {
        decimal? GpsLatitude { get; set; }
        decimal? GpsLongitude { get; set; }
        decimal? GpsHeight { get; set; }
    }
}
