/*
 * Settings contract for a map: language, center, zoom, map type, on/off switches for interactions
 * and controls, and the directions and autocomplete services. Every setting is a read-write
 * property except the two services.
 */
using Calvobex.GoogleMap.AutoComplete;
using Calvobex.GoogleMap.Directions;
using Calvobex.GoogleMap.Directions.Results;
using Calvobex.GoogleMap.Geocoding;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Kml.Data;
using Calvobex.GoogleMap.Languages;
using Calvobex.GoogleMap.Maps;
using Calvobex.GoogleMap.Places;
using Calvobex.GoogleMap.Places.Result;

internal interface IMapOptions
{
    // Properties
    ELanguage MapLanguage { get; set; }
    LatLng MapCenter { get; set; }
    int MapZoom { get; set; }
    //ROADMAP displays the default road map view. This is the default map type.
    //SATELLITE displays Google Earth satellite images
    //HYBRID displays a mixture of normal and satellite views
    //TERRAIN displays a physical map based on terrain information.
    //OPENSTREETMAP
    MapTypeIdOption MapTypeId { get; set; }
    /// <summary>
    /// Each bool from here down switches one map behaviour or control on or off. The interface
    /// fixes no default for any of them.
    /// </summary>
    bool Map45DegreeImageryEnable { get; set; }
    bool MapDoubleClickZoomEnable { get; set; }
    bool MapDraggable { get; set; }
    bool MapKeyboardShortcutsEnable { get; set; }
    bool MapTypeControlEnable { get; set; }
    bool MapOverviewControlEnable { get; set; }
    bool MapPanControlEnable { get; set; }
    bool MapRotateControlEnable { get; set; }
    bool MapScaleControlEnable { get; set; }
    bool MapScrollWheelEnable { get; set; }
    bool MapStreetViewControlEnable { get; set; }
    bool MapZoomControlEnable { get; set; }
    bool MapFullScreenControlEnable { get; set; }
    /// <summary>
    /// Get-only, like AutoCompleteService below: callers use the instance the implementer supplies
    /// but cannot replace it.
    /// </summary>
    DirectionsService DirectionsService { get; }
    AutoCompleteService AutoCompleteService { get; }
}
