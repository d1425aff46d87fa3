/*
 * Receives calls from script in the map web page and turns each into a call on the hosting Map.
 * Every method forwards: view and mouse notices go to Map, marker and shape notices to its
 * FeatureLayerCollection, service results and overlay-file notices to Map's request and KML
 * methods, and data-layer feature notices to DataLayerService.DataLayer. The only work in between
 * is casting integer codes to enums, picking a handler per marker layer type for clustering, and
 * parsing a cluster's index list. All state is the one Map reference given at construction, and
 * nothing is cached or queued, so each call reaches the host in the order the page makes it.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.Kml.Data;

namespace Calvobex.GoogleMap.Maps.WindowsForms
{
    /// <summary>
    /// COM visibility lets a COM client, such as script in a hosted browser page, find these public
    /// methods by name at run time. Each method's name and parameter order are therefore the
    /// contract the page calls against, and renaming a method or reordering its parameters breaks
    /// the page's calls without any compile error.
    /// </summary>
    [ComVisible(true)]
    public class WebpageCallback
    {
        /// <summary>
        /// The only state: the control that every callback is forwarded to. It is readonly, so one
        /// bridge instance always serves the same map.
        /// </summary>
        private readonly Map m_map;

        /// <summary>
        /// host must be non-null. It is stored without a check and every callback dereferences it,
        /// so a null here makes each later call throw NullReferenceException.
        /// </summary>
        public WebpageCallback(Map host)
        {
            this.m_map = host;
        }

        /// <summary>
        /// Reports the map's first ready state as a center, a zoom level and bounds given by the
        /// south-west and north-east corners. The seven values pass to Map unchanged and in the
        /// same order.
        /// </summary>
        public void RaiseMapInitializedEvent
            (double centerLat, double centerLng, int zoom, double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.RaiseMapInitialized(centerLat, centerLng, zoom, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Carries the same seven values as the initialized callback but goes to a separate Map
        /// method, so the host can tell an idle notice from the first-ready one.
        /// </summary>
        public void RaiseMapIdleEvent
            (double centerLat, double centerLng, int zoom, double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.RaiseMapIdle(centerLat, centerLng, zoom, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Center, zoom and bounds changes each arrive as their own call and carry only the changed
        /// values, unlike the idle call, which carries the whole view.
        /// </summary>
        public void RaiseMapCenterChangedEvent(double centerLat, double centerLng)
        {
            this.m_map.RaiseCenterChanged(centerLat, centerLng);
        }

        /// <summary>
        /// Zoom arrives as an int and is the only integral view value; center and bounds are
        /// doubles.
        /// </summary>
        public void RaiseMapZoomChangedEvent(int zoom)
        {
            this.m_map.RaiseZoomChanged(zoom);
        }

        public void RaiseMapBoundsChangedEvent(double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.RaiseBoundsChanged(swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// The mouse callbacks pass x and y alongside the pointer's latitude and longitude. Neither
        /// pair is converted or checked here.
        /// </summary>
        public void RaiseMapMouseMoveEvent(double x, double y, double lat, double lng)
        {
            this.m_map.RaiseMouseMove(x, y, lat, lng);
        }

        public void RaiseMapMouseUpEvent(double x, double y, double lat, double lng)
        {
            this.m_map.RaiseMouseUp(x, y, lat, lng);
        }

        public void RaiseMapMouseDownEvent(double x, double y, double lat, double lng)
        {
            this.m_map.RaiseMouseDown(x, y, lat, lng);
        }

        /// <summary>
        /// Only the click callbacks carry a button, and here it is forwarded as a raw int. The
        /// data-layer click further down is the only place where the bridge casts it to
        /// MouseButtonOption.
        /// </summary>
        public void RaiseMapMouseClickEvent(double x, double y, double lat, double lng, int button)
        {
            this.m_map.RaiseMouseClick(x, y, lat, lng, button);
        }

        public void RaiseMapMouseDoubleClickEvent(double x, double y, double lat, double lng)
        {
            this.m_map.RaiseMouseDoubleClick(x, y, lat, lng);
        }

        /// <summary>
        /// Marker callbacks name the layer by both its type code and its id, and name the marker by
        /// its index within that layer. The type int is cast to EFeatureLayerType without a range
        /// check; a C# enum cast never fails, so an unknown code reaches FeatureLayerCollection as
        /// an undefined enum value.
        /// </summary>
        public void RaiseMapMarkerMouseOverEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            // The bridge keeps no reference to FeatureLayerCollection; it reads the property from
            // the map on every call.
            this.m_map.FeatureLayerCollection.OnMarkerMouseOver
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        public void RaiseMapMarkerMouseLeaveEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnMarkerMouseLeave
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Marker clicks put the button after the coordinates, the same position it has in the map
        /// click, and forward it unconverted.
        /// </summary>
        public void RaiseMapMarkerMouseClickEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng, int button)
        {
            this.m_map.FeatureLayerCollection.OnMarkerMouseClick
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng, button);
        }

        public void RaiseMapMarkerMouseDoubleClickEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnMarkerMouseDoubleClick
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        /// <summary>
        /// A drag arrives as separate start, drag and end calls, each with the pointer's current
        /// position. The bridge keeps no drag state, so any pairing of start and end is left to
        /// FeatureLayerCollection.
        /// </summary>
        public void RaiseMapMarkerDragStartEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnMarkerDragStart
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        public void RaiseMapMarkerDragEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnMarkerDrag
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Drag end carries the final pointer position. It is forwarded at once, with no check that
        /// a start came first.
        /// </summary>
        public void RaiseMapMarkerDragEndEvent
            (int featureLayerType, string layerId, int markerIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnMarkerDragEnd
                ((EFeatureLayerType)featureLayerType, layerId, markerIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Shape callbacks carry no layer type. Polylines, polygons, circles and rectangles each
        /// have their own handler names, so the layer id and the shape's index within the layer are
        /// enough to route them.
        /// </summary>
        public void RaiseMapPolylineMouseMoveEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolylineMouseMove
                (layerId, polylineIndex, x, y, lat, lng);
        }

        public void RaiseMapPolylineMouseLeaveEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolylineMouseLeave
                (layerId, polylineIndex, x, y, lat, lng);
        }

        public void RaiseMapPolylineMouseClickEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng, int button)
        {
            this.m_map.FeatureLayerCollection.OnPolylineMouseClick
                (layerId, polylineIndex, x, y, lat, lng, button);
        }

        public void RaiseMapPolylineMouseDoubleClickEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolylineMouseDoubleClick
                (layerId, polylineIndex, x, y, lat, lng);
        }

        /// <summary>
        /// pathStr is passed through as text and not parsed; any decoding happens in
        /// FeatureLayerCollection.
        /// </summary>
        public void RaiseMapPolylineDragStartEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng, string pathStr)
        {
            this.m_map.FeatureLayerCollection.OnPolylineDragStart
                (layerId, polylineIndex, x, y, lat, lng, pathStr);
        }

        public void RaiseMapPolylineDragEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng, string pathStr)
        {
            this.m_map.FeatureLayerCollection.OnPolylineDrag
                (layerId, polylineIndex, x, y, lat, lng, pathStr);
        }

        public void RaiseMapPolylineDragEndEvent
            (string layerId, int polylineIndex, double x, double y, double lat, double lng, string pathStr)
        {
            this.m_map.FeatureLayerCollection.OnPolylineDragEnd
                (layerId, polylineIndex, x, y, lat, lng, pathStr);
        }

        /// <summary>
        /// Sent when the line's editable flag changes. The path string travels with the new flag,
        /// and there is no pointer position.
        /// </summary>
        public void RaiseMapPolylineEditableChangedEvent
            (string layerId, int polylineIndex, bool editable, string pathStr)
        {
            this.m_map.FeatureLayerCollection.OnPolylineEditableChanged
                (layerId, polylineIndex, editable, pathStr);
        }

        /// <summary>
        /// Polygon callbacks mirror the polyline ones, with the same layer id, index and pointer
        /// arguments in the same order.
        /// </summary>
        public void RaiseMapPolygonMouseMoveEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolygonMouseMove
                (layerId, polygonIndex, x, y, lat, lng);
        }

        public void RaiseMapPolygonMouseLeaveEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolygonMouseLeave
                (layerId, polygonIndex, x, y, lat, lng);
        }

        public void RaiseMapPolygonMouseClickEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng, int button)
        {
            this.m_map.FeatureLayerCollection.OnPolygonMouseClick
                (layerId, polygonIndex, x, y, lat, lng, button);
        }

        public void RaiseMapPolygonMouseDoubleClickEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnPolygonMouseDoubleClick
                (layerId, polygonIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Polygon drags carry pathsStr instead of pathStr, and it is likewise forwarded as text
        /// without parsing.
        /// </summary>
        public void RaiseMapPolygonDragStartEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng, string pathsStr)
        {
            this.m_map.FeatureLayerCollection.OnPolygonDragStart
                (layerId, polygonIndex, x, y, lat, lng, pathsStr);
        }

        public void RaiseMapPolygonDragEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng, string pathsStr)
        {
            this.m_map.FeatureLayerCollection.OnPolygonDrag(layerId, polygonIndex, x, y, lat, lng, pathsStr);
        }

        public void RaiseMapPolygonDragEndEvent
            (string layerId, int polygonIndex, double x, double y, double lat, double lng, string pathsStr)
        {
            this.m_map.FeatureLayerCollection.OnPolygonDragEnd(layerId, polygonIndex, x, y, lat, lng, pathsStr);
        }

        public void RaiseMapPolygonEditableChangedEvent
            (string layerId, int polygonIndex, bool editable, string pathsStr)
        {
            this.m_map.FeatureLayerCollection.OnPolygonEditableChanged(layerId, polygonIndex, editable, pathsStr);
        }

        /// <summary>
        /// Circle move, leave, click and double click take the same form as the polyline and
        /// polygon ones: layer id, circle index and pointer position, with a button only on click.
        /// </summary>
        public void RaiseMapCircleMouseMoveEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnCircleMouseMove
                (layerId, circleIndex, x, y, lat, lng);
        }

        public void RaiseMapCircleMouseLeaveEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnCircleMouseLeave
                (layerId, circleIndex, x, y, lat, lng);
        }

        public void RaiseMapCircleMouseClickEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng, int button)
        {
            this.m_map.FeatureLayerCollection.OnCircleMouseClick
                (layerId, circleIndex, x, y, lat, lng, button);
        }

        public void RaiseMapCircleMouseDoubleClickEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnCircleMouseDoubleClick
                (layerId, circleIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Circle drags describe the shape by centerLat, centerLng and radius rather than by a path
        /// string, and send them after the pointer position.
        /// </summary>
        public void RaiseMapCircleDragStartEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng,
                double centerLat, double centerLng, double radius)
        {
            this.m_map.FeatureLayerCollection.OnCircleDragStart
                (layerId, circleIndex, x, y, lat, lng, centerLat, centerLng, radius);
        }

        public void RaiseMapCircleDragEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng,
                double centerLat, double centerLng, double radius)
        {
            this.m_map.FeatureLayerCollection.OnCircleDrag
                (layerId, circleIndex, x, y, lat, lng, centerLat, centerLng, radius);
        }

        public void RaiseMapCircleDragEndEvent
            (string layerId, int circleIndex, double x, double y, double lat, double lng,
                double centerLat, double centerLng, double radius)
        {
            this.m_map.FeatureLayerCollection.OnCircleDragEnd
                (layerId, circleIndex, x, y, lat, lng, centerLat, centerLng, radius);
        }

        /// <summary>
        /// A circle's editable change reports the new flag with the center and radius, and no
        /// pointer position.
        /// </summary>
        public void RaiseMapCircleEditableChangedEvent
            (string layerId, int circleIndex, bool editable, double centerLat, double centerLng, double radius)
        {
            this.m_map.FeatureLayerCollection.OnCircleEditableChanged
                (layerId, circleIndex, editable, centerLat, centerLng, radius);
        }

        /// <summary>
        /// Rectangle pointer callbacks follow the same layer id, index and position pattern as the
        /// other shapes.
        /// </summary>
        public void RaiseMapRectangleMouseMoveEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleMouseMove
                (layerId, rectangleIndex, x, y, lat, lng);
        }

        public void RaiseMapRectangleMouseLeaveEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleMouseLeave
                (layerId, rectangleIndex, x, y, lat, lng);
        }

        public void RaiseMapRectangleMouseClickEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng, int button)
        {
            this.m_map.FeatureLayerCollection.OnRectangleMouseClick
                (layerId, rectangleIndex, x, y, lat, lng, button);
        }

        public void RaiseMapRectangleMouseDoubleClickEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleMouseDoubleClick
                (layerId, rectangleIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Rectangles are described by their south-west and north-east corners, in the same corner
        /// order the map bounds use.
        /// </summary>
        public void RaiseMapRectangleDragStartEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng,
                double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleDragStart
                (layerId, rectangleIndex, x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        public void RaiseMapRectangleDragEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng,
                double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleDrag
                (layerId, rectangleIndex, x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        public void RaiseMapRectangleDragEndEvent
            (string layerId, int rectangleIndex, double x, double y, double lat, double lng,
                double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleDragEnd
                (layerId, rectangleIndex, x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// A rectangle's editable change gives the new flag with both corners and no pointer
        /// position.
        /// </summary>
        public void RaiseMapRectangleEditableChangedEvent
            (string layerId, int rectangleIndex, bool editable, double swLat, double swLng, double neLat, double neLng)
        {
            this.m_map.FeatureLayerCollection.OnRectangleEditableChanged
                (layerId, rectangleIndex, editable, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Service results arrive as a status code and a result string. Both go to Map untouched,
        /// with the status still an int, so interpreting the status and parsing the string are
        /// Map's job.
        /// </summary>
        public void RaiseMapGeocodingCompletedEvent(int status, string jsString)
        {
            this.m_map.RequestGeocode(status, jsString);
        }

        /// <summary>
        /// Reverse geocoding sends the same status and string pair, handed to a separate Map
        /// method.
        /// </summary>
        public void RaiseMapReverseGeocodingCompletedEvent(int status, string jsString)
        {
            this.m_map.RequestReverseGeocode(status, jsString);
        }

        /// <summary>
        /// Directions results follow the same pattern: an int status and a string, forwarded
        /// unparsed.
        /// </summary>
        public void RaiseMapDirectionsServiceCompletedEvent(int status, string jsString)
        {
            this.m_map.RequestDirections(status, jsString);
        }

        /// <summary>
        /// Unlike the other service results, autocomplete reports a location as latitude, longitude
        /// and a formatted address, with the status last. The argument order matches Map's
        /// RequestAutoComplete, not the other callbacks.
        /// </summary>
        public void RaiseMapAutoCompleteEndEvent(double lat, double lng, string formattedAddress, int status)
        {
            this.m_map.RequestAutoComplete(lat, lng, formattedAddress, status);
        }

        /// <summary>
        /// Elevation, place search and place details results also arrive as a status plus
        /// resultString and are forwarded unparsed.
        /// </summary>
        public void RaiseMapElevationCompletedEvent(int status, string resultString)
        {
            this.m_map.RequestElevation(status, resultString);
        }

        public void RaiseMapPlaceSearchServiceCompletedEvent(int status, string resultString)
        {
            this.m_map.RequestPlacesSearch(status, resultString);
        }

        public void RaiseMapPlaceDetailsServiceCompletedEvent(int status, string resultString)
        {
            this.m_map.RequestPlaceDetails(status, resultString);
        }

        /// <summary>
        /// Overlay-file notices are keyed by layerId. A click forwards its data string to Map's
        /// AddKmlLayer as text.
        /// </summary>
        public void RaiseKmlClickEvent(string layerId, string jsString)
        {
            this.m_map.AddKmlLayer(layerId, jsString);
        }

        /// <summary>
        /// The status int is cast straight to KmlLayerStatusOption. As with every enum cast here,
        /// no range check is made.
        /// </summary>
        public void RaiseKmlStatusChangedEvent(string layerId, int status)
        {
            this.m_map.AddKmlLayerWithStatus(layerId, (KmlLayerStatusOption)status);
        }

        /// <summary>
        /// A default viewport change carries only the layer id, and Map's AddKmlLayerByUrl receives
        /// nothing else from this call.
        /// </summary>
        public void RaiseKmlDefaultViewportChangedEvent(string layerId)
        {
            this.m_map.AddKmlLayerByUrl(layerId);
        }

        /// <summary>
        /// Routes the start of clustering to the handler for the named marker layer type. Each
        /// clusterable layer type has its own FeatureLayerCollection method, so adding a marker
        /// type means adding a case here and in the two switches below.
        /// </summary>
        public void RaiseFeatureClusteringBeginEvent
            (int featureLayerType, string layerId)
        {
            EFeatureLayerType featureLayerTypeEnum = (EFeatureLayerType)featureLayerType;
            // Codes that match no case, including non-marker layer types, fall out of the switch,
            // and the notice is dropped without any error.
            switch (featureLayerTypeEnum)
            {
                case EFeatureLayerType.ClusterableIcon:
                    this.m_map.FeatureLayerCollection.OnClusterableIconClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    this.m_map.FeatureLayerCollection.OnClusterableCharPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    this.m_map.FeatureLayerCollection.OnClusterableDotPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    this.m_map.FeatureLayerCollection.OnClusterableIconPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    this.m_map.FeatureLayerCollection.OnClusterableTextPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    this.m_map.FeatureLayerCollection.OnClusterablePin1ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    this.m_map.FeatureLayerCollection.OnClusterablePin2ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    this.m_map.FeatureLayerCollection.OnClusterablePin3ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    this.m_map.FeatureLayerCollection.OnClusterablePin4ClusteringBegin(layerId);
                    break;
            }
        }

        /// <summary>
        /// The end of clustering carries clustersStr, which is passed as text to the same family of
        /// per-type handlers as the begin call.
        /// </summary>
        public void RaiseFeatureClusteringEndEvent
            (int featureLayerType, string layerId, string clustersStr)
        {
            // This dispatch is the same as in the begin call. The begin and end switches must list
            // the same types, or a layer would receive one notice without the other.
            EFeatureLayerType featureLayerTypeEnum = (EFeatureLayerType)featureLayerType;
            switch (featureLayerTypeEnum)
            {
                case EFeatureLayerType.ClusterableIcon:
                    this.m_map.FeatureLayerCollection.OnClusterableIconClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    this.m_map.FeatureLayerCollection.OnClusterableCharPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    this.m_map.FeatureLayerCollection.OnClusterableDotPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    this.m_map.FeatureLayerCollection.OnClusterableIconPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    this.m_map.FeatureLayerCollection.OnClusterableTextPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    this.m_map.FeatureLayerCollection.OnClusterablePin1ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    this.m_map.FeatureLayerCollection.OnClusterablePin2ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    this.m_map.FeatureLayerCollection.OnClusterablePin3ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    this.m_map.FeatureLayerCollection.OnClusterablePin4ClusteringEnd(layerId, clustersStr);
                    break;
            }
        }

        /// <summary>
        /// A cluster click identifies the cluster by clusterIndex and its members by
        /// indexListString. The list is read as a JSON int array and turned into a List&lt;int&gt;;
        /// for example, the text [2,5,9] becomes a three-item list holding 2, 5 and 9.
        /// </summary>
        public void RaiseFeatureClusterMouseClickEvent
            (int featureLayerType, string layerId, int clusterIndex, string indexListString,
                double x, double y, double lat, double lng)
        {
            EFeatureLayerType featureLayerTypeEnum = (EFeatureLayerType)featureLayerType;
            switch (featureLayerTypeEnum)
            {
                case EFeatureLayerType.ClusterableIcon:
                    this.m_map.FeatureLayerCollection.OnClusterableIconClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    this.m_map.FeatureLayerCollection.OnClusterableCharPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    this.m_map.FeatureLayerCollection.OnClusterableDotPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    this.m_map.FeatureLayerCollection.OnClusterableIconPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    this.m_map.FeatureLayerCollection.OnClusterableTextPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    this.m_map.FeatureLayerCollection.OnClusterablePin1ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    this.m_map.FeatureLayerCollection.OnClusterablePin2ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    this.m_map.FeatureLayerCollection.OnClusterablePin3ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    this.m_map.FeatureLayerCollection.OnClusterablePin4ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
            }
        }

        /// <summary>
        /// Data-layer callbacks describe a feature by three strings: geometry JSON, id and
        /// properties JSON. They go to whatever DataLayer DataLayerService exposes at the moment of
        /// the call, because the bridge reads that property chain each time instead of keeping a
        /// reference.
        /// </summary>
        public void RaiseDataLayerAddFeatureEvent(string extendedGeometryJsonStr, string id, string propertiesJsonStr)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureAdd(extendedGeometryJsonStr, id, propertiesJsonStr);
        }

        /// <summary>
        /// Removal carries the same three strings as addition, so a removed feature arrives
        /// described the same way as an added one.
        /// </summary>
        public void RaiseDataLayerRemoveFeatureEvent(string extendedGeometryJsonStr, string id, string propertiesJsonStr)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureRemove(extendedGeometryJsonStr, id, propertiesJsonStr);
        }

        /// <summary>
        /// This is the only data-layer callback with a button. The int is cast to MouseButtonOption
        /// here, while the marker and shape click callbacks leave it as an int.
        /// </summary>
        public void RaiseDataLayerFeatureMouseClickEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng, int button)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseClick(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng, (MouseButtonOption)button);
        }

        /// <summary>
        /// Double click, down, out, over and up share one form: the three feature strings, then the
        /// pointer's x, y, latitude and longitude, forwarded in that order.
        /// </summary>
        public void RaiseDataLayerFeatureMouseDoubleClickEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseDoubleClick(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseDownEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseDown(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseOutEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseOut(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseOverEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseOver(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng);
        }

        /// <summary>
        /// Mouse up closes the data-layer set. Nothing here pairs it with an earlier mouse down.
        /// </summary>
        public void RaiseDataLayerFeatureMouseUpEvent
            (string extendedGeometryJsonStr, string id, string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            this.m_map.DataLayerService.DataLayer.ForwardFeatureMouseUp(
                extendedGeometryJsonStr, id, propertiesJsonStr, x, y, lat, lng);
        }
    }
}
