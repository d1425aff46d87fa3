/*
 * Receives calls from script in a hosted map page and passes each one to the Map it was built
 * with, either unchanged or with a simple conversion. Whole-map view and mouse reports go straight
 * to the Map. Per-shape reports for markers, polylines, polygons, circles and rectangles go to its
 * FeatureLayerCollection. Lookup and KML results go to Map handler methods, and feature reports go
 * to DataLayerService.DataLayer. The only state is the host reference set in the constructor, so
 * every callback depends on it. The only conversions are casts of integer codes to enums and, for
 * cluster mouse events, parsing an index list into a List<int>.
 */
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.FeatureLayers;
using System.Linq;
using Calvobex.GoogleMap.Kml.Data;

namespace Calvobex.GoogleMap.Maps.Wpf
{
    /// <summary>
    /// Marked COM-visible so COM clients, such as script in an embedded browser, can invoke its
    /// public methods. Those callers bind to each method by name and by argument position at run
    /// time. Renaming a method, reordering its parameters or changing their types breaks the page
    /// side without any compile error.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WebpageCallback
    {
        /// <summary>
        /// This is the control every callback forwards to. It is readonly and assigned only in the
        /// constructor, so the target cannot change after construction. No method checks it for
        /// null, so a null host makes each callback throw NullReferenceException on its first
        /// dereference.
        /// </summary>
        private readonly Map _host;

        /// <summary>
        /// Stores the host without validation. Passing null succeeds here and fails only later,
        /// when the page first calls back.
        /// </summary>
        public WebpageCallback(Map host)
        {
            _host = host;
        }

        #region Map

        /// <summary>
        /// Reports the first full view: the center, an integer zoom, then the south-west and
        /// north-east corners of the visible bounds. RaiseMapIdleEvent below takes the identical
        /// seven arguments, so a signature change to one usually needs the same change to the other
        /// and to both Map methods.
        /// </summary>
        public void RaiseMapInitializedEvent(double centerLat, double centerLng, int zoom,
            double swLat, double swLng, double neLat, double neLng)
        {
            // Arguments pass straight through in the order received. No range check on zoom,
            // latitude or longitude happens here.
            _host.RaiseMapInitialized(centerLat, centerLng, zoom, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Forwarded to RaiseMapIdle rather than RaiseMapInitialized, so the host receives two
        /// distinct notifications even though the values have the same shape.
        /// </summary>
        public void RaiseMapIdleEvent(double centerLat, double centerLng, int zoom,
            double swLat, double swLng, double neLat, double neLng)
        {
            _host.RaiseMapIdle(centerLat, centerLng, zoom, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Center, zoom and bounds changes each arrive as separate calls carrying only their own
        /// values. The initialized and idle callbacks are the only ones here that deliver center,
        /// zoom and bounds together.
        /// </summary>
        public void RaiseMapCenterChangedEvent(double centerLat, double centerLng)
        {
            _host.RaiseMapCenterChanged(centerLat, centerLng);
        }

        public void RaiseMapZoomChangedEvent(int zoom)
        {
            _host.RaiseMapZoomChanged(zoom);
        }

        /// <summary>
        /// Bounds are given as two corners, south-west then north-east, each as latitude followed
        /// by longitude. The rectangle callbacks further down use the same corner order.
        /// </summary>
        public void RaiseMapBoundsChangedEvent(double swLat, double swLng, double neLat, double neLng)
        {
            _host.RaiseMapBoundsChanged(swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Pointer callbacks pass the position as x, y and then as lat, lng. Move, up, down and
        /// double click carry no button value; only the click callback does.
        /// </summary>
        public void RaiseMapMouseMoveEvent(double x, double y, double lat, double lng)
        {
            _host.RaiseMapMouseMove(x, y, lat, lng);
        }

        public void RaiseMapMouseUpEvent(double x, double y, double lat, double lng)
        {
            _host.RaiseMapMouseUp(x, y, lat, lng);
        }

        public void RaiseMapMouseDownEvent(double x, double y, double lat, double lng)
        {
            _host.RaiseMapMouseDown(x, y, lat, lng);
        }

        /// <summary>
        /// The button is forwarded as the raw integer. Unlike the data-layer click further down, it
        /// is not cast to MouseButtonOption here, so interpreting the code is left to
        /// RaiseMapMouseClick.
        /// </summary>
        public void RaiseMapMouseClickEvent(double x, double y, double lat, double lng, int button)
        {
            _host.RaiseMapMouseClick(x, y, lat, lng, button);
        }

        public void RaiseMapMouseDoubleClickEvent(double x, double y, double lat, double lng)
        {
            _host.RaiseMapMouseDoubleClick(x, y, lat, lng);
        }

        /// <summary>
        /// Marker callbacks are the only shape callbacks that take a layer type, and the integer is
        /// cast to EFeatureLayerType before forwarding. A cast from int to an enum never fails, so
        /// a value with no named member still reaches OnMarkerMouseOver. layerId and markerIndex
        /// together pick out the marker within its layer.
        /// </summary>
        public void RaiseMapMarkerMouseOverEvent(int featureLayerType, string layerId, int markerIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerMouseOver((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Mouse leave pairs with mouse over by layerId and markerIndex. This class forwards the
        /// two independently and keeps nothing between them.
        /// </summary>
        public void RaiseMapMarkerMouseLeaveEvent(int featureLayerType, string layerId, int markerIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerMouseLeave((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Uses the same layer-type cast as the other marker callbacks. The button stays an int, as
        /// with the map click.
        /// </summary>
        public void RaiseMapMarkerMouseClickEvent(int featureLayerType, string layerId, int markerIndex,
             double x, double y, double lat, double lng, int button)
        {
            _host.FeatureLayerCollection.OnMarkerMouseClick((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng, button);

        }

        public void RaiseMapMarkerMouseDoubleClickEvent(int featureLayerType, string layerId, int markerIndex,
             double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerMouseDoubleClick((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Drag start, drag and drag end form one sequence per drag, and each call is forwarded on
        /// its own. This class holds no drag state between them, so the order the handlers see is
        /// exactly the order in which the page calls.
        /// </summary>
        public void RaiseMapMarkerDragStartEvent(int featureLayerType, string layerId, int markerIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerDragStart((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// This may be called many times between start and end. Each call is forwarded at once,
        /// with no throttling or merging here.
        /// </summary>
        public void RaiseMapMarkerDragEvent(int featureLayerType, string layerId, int markerIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerDrag((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// This is the last call of a drag sequence. Like start and drag, it passes only the four
        /// position values, with no separate marker geometry.
        /// </summary>
        public void RaiseMapMarkerDragEndEvent(int featureLayerType, string layerId, int markerIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnMarkerDragEnd((EFeatureLayerType)featureLayerType, layerId, markerIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Polyline, polygon, circle and rectangle callbacks take no layer type, only layerId and
        /// the shape's index within that layer. Resolving the layer is left to
        /// FeatureLayerCollection.
        /// </summary>
        public void RaiseMapPolylineMouseMoveEvent(string layerId, int polylineIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolylineMouseMove(layerId, polylineIndex,
                x, y, lat, lng);
        }

        public void RaiseMapPolylineMouseLeaveEvent(string layerId, int polylineIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolylineMouseLeave(layerId, polylineIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// The button is passed through as an int, as with map and marker clicks.
        /// </summary>
        public void RaiseMapPolylineMouseClickEvent(string layerId, int polylineIndex,
             double x, double y, double lat, double lng, int button)
        {
            _host.FeatureLayerCollection.OnPolylineMouseClick(layerId, polylineIndex,
                x, y, lat, lng, button);
        }

        public void RaiseMapPolylineMouseDoubleClickEvent(string layerId, int polylineIndex,
             double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolylineMouseDoubleClick(layerId, polylineIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Polyline drags add pathStr, the line's path as a string built by the page. It is
        /// forwarded without parsing, so its format is shared only between the page script and the
        /// OnPolyline drag handlers.
        /// </summary>
        public void RaiseMapPolylineDragStartEvent(string layerId, int polylineIndex,
            double x, double y, double lat, double lng, string pathStr)
        {
            _host.FeatureLayerCollection.OnPolylineDragStart(layerId, polylineIndex,
                x, y, lat, lng, pathStr);
        }

        public void RaiseMapPolylineDragEvent(string layerId, int polylineIndex,
            double x, double y, double lat, double lng, string pathStr)
        {
            _host.FeatureLayerCollection.OnPolylineDrag(layerId, polylineIndex,
                x, y, lat, lng, pathStr);
        }

        public void RaiseMapPolylineDragEndEvent(string layerId, int polylineIndex,
            double x, double y, double lat, double lng, string pathStr)
        {
            _host.FeatureLayerCollection.OnPolylineDragEnd(layerId, polylineIndex,
                x, y, lat, lng, pathStr);
        }

        /// <summary>
        /// Sent when a polyline's editable flag changes. No position is included; the handler gets
        /// the new flag and the current path string in one call.
        /// </summary>
        public void RaiseMapPolylineEditableChangedEvent(string layerId, int polylineIndex,
            bool editable, string pathStr)
        {
            _host.FeatureLayerCollection.OnPolylineEditableChanged(layerId, polylineIndex, editable, pathStr);
        }

        /// <summary>
        /// Polygon pointer callbacks mirror the polyline ones one for one, keyed by layerId and
        /// polygonIndex.
        /// </summary>
        public void RaiseMapPolygonMouseMoveEvent(string layerId, int polygonIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolygonMouseMove(layerId, polygonIndex,
                x, y, lat, lng);
        }

        public void RaiseMapPolygonMouseLeaveEvent(string layerId, int polygonIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolygonMouseLeave(layerId, polygonIndex,
                x, y, lat, lng);
        }

        public void RaiseMapPolygonMouseClickEvent(string layerId, int polygonIndex,
             double x, double y, double lat, double lng, int button)
        {
            _host.FeatureLayerCollection.OnPolygonMouseClick(layerId, polygonIndex,
                x, y, lat, lng, button);
        }

        public void RaiseMapPolygonMouseDoubleClickEvent(string layerId, int polygonIndex,
             double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnPolygonMouseDoubleClick(layerId, polygonIndex,
                x, y, lat, lng);
        }

        /// <summary>
        /// Polygon drags pass pathsStr rather than the single-path pathStr used by polylines. It is
        /// also forwarded unparsed, leaving its format to OnPolygonDragStart and the other polygon
        /// handlers.
        /// </summary>
        public void RaiseMapPolygonDragStartEvent(string layerId, int polygonIndex,
            double x, double y, double lat, double lng, string pathsStr)
        {
            _host.FeatureLayerCollection.OnPolygonDragStart(layerId, polygonIndex,
                x, y, lat, lng, pathsStr);
        }

        public void RaiseMapPolygonDragEvent(string layerId, int polygonIndex,
            double x, double y, double lat, double lng, string pathsStr)
        {
            _host.FeatureLayerCollection.OnPolygonDrag(layerId, polygonIndex,
                x, y, lat, lng, pathsStr);
        }

        public void RaiseMapPolygonDragEndEvent(string layerId, int polygonIndex,
            double x, double y, double lat, double lng, string pathsStr)
        {
            _host.FeatureLayerCollection.OnPolygonDragEnd(layerId, polygonIndex,
                x, y, lat, lng, pathsStr);
        }

        /// <summary>
        /// Like the polyline version, this carries the flag and the geometry string but no
        /// position.
        /// </summary>
        public void RaiseMapPolygonEditableChangedEvent(string layerId,
            int polygonIndex, bool editable, string pathsStr)
        {
            _host.FeatureLayerCollection.OnPolygonEditableChanged(layerId, polygonIndex, editable, pathsStr);
        }

        /// <summary>
        /// Circle pointer callbacks carry no geometry. Only circle drags and editable changes
        /// include the center and radius.
        /// </summary>
        public void RaiseMapCircleMouseMoveEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnCircleMouseMove(layerId, circleIndex,
                x, y, lat, lng);
        }

        public void RaiseMapCircleMouseLeaveEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnCircleMouseLeave(layerId,
                circleIndex, x, y, lat, lng);
        }

        public void RaiseMapCircleMouseClickEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng, int button)
        {
            _host.FeatureLayerCollection.OnCircleMouseClick(layerId,
                circleIndex, x, y, lat, lng, button);
        }

        public void RaiseMapCircleMouseDoubleClickEvent(string layerId, int circleIndex, double x,
             double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnCircleMouseDoubleClick(layerId,
                circleIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Circle drags report geometry as centerLat, centerLng and radius instead of a path
        /// string, so the handler gets plain numbers with no parsing. The pointer's lat, lng and
        /// the circle's center are separate arguments, and they differ whenever the drag is not
        /// held exactly at the center.
        /// </summary>
        public void RaiseMapCircleDragStartEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            _host.FeatureLayerCollection.OnCircleDragStart(layerId, circleIndex,
                x, y, lat, lng, centerLat, centerLng, radius);
        }

        public void RaiseMapCircleDragEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            _host.FeatureLayerCollection.OnCircleDrag(layerId, circleIndex,
                x, y, lat, lng, centerLat, centerLng, radius);
        }

        public void RaiseMapCircleDragEndEvent(string layerId, int circleIndex, double x,
            double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            _host.FeatureLayerCollection.OnCircleDragEnd(layerId, circleIndex,
                x, y, lat, lng, centerLat, centerLng, radius);
        }

        /// <summary>
        /// No position here, only the flag with the current center and radius.
        /// </summary>
        public void RaiseMapCircleEditableChangedEvent(string layerId, int circleIndex,
            bool editable, double centerLat, double centerLng, double radius)
        {
            _host.FeatureLayerCollection.OnCircleEditableChanged(layerId, circleIndex, editable,
                centerLat, centerLng, radius);
        }

        /// <summary>
        /// Rectangle pointer callbacks likewise carry no bounds. Bounds come only with rectangle
        /// drags and editable changes.
        /// </summary>
        public void RaiseMapRectangleMouseMoveEvent(string layerId, int rectangleIndex,
            double x, double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnRectangleMouseMove(layerId, rectangleIndex,
                x, y, lat, lng);
        }

        public void RaiseMapRectangleMouseLeaveEvent(string layerId, int rectangleIndex, double x,
            double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnRectangleMouseLeave(layerId,
                rectangleIndex, x, y, lat, lng);
        }

        public void RaiseMapRectangleMouseClickEvent(string layerId, int rectangleIndex, double x,
            double y, double lat, double lng, int button)
        {
            _host.FeatureLayerCollection.OnRectangleMouseClick(layerId,
                rectangleIndex, x, y, lat, lng, button);
        }

        public void RaiseMapRectangleMouseDoubleClickEvent(string layerId, int rectangleIndex, double x,
             double y, double lat, double lng)
        {
            _host.FeatureLayerCollection.OnRectangleMouseDoubleClick(layerId,
                rectangleIndex, x, y, lat, lng);
        }

        /// <summary>
        /// Rectangle drags append the shape's bounds as swLat, swLng, neLat, neLng, matching the
        /// corner order of RaiseMapBoundsChangedEvent. For example, a rectangle spanning latitudes
        /// 10 to 12 and longitudes 20 to 23 arrives as 10, 20, 12, 23 after the four position
        /// values.
        /// </summary>
        public void RaiseMapRectangleDragStartEvent(string layerId, int rectangleIndex, double x,
            double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng)
        {
            _host.FeatureLayerCollection.OnRectangleDragStart(layerId, rectangleIndex,
                x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        public void RaiseMapRectangleDragEvent(string layerId, int rectangleIndex, double x,
            double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng)
        {
            _host.FeatureLayerCollection.OnRectangleDrag(layerId, rectangleIndex,
                x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        public void RaiseMapRectangleDragEndEvent(string layerId, int rectangleIndex, double x,
            double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng)
        {
            _host.FeatureLayerCollection.OnRectangleDragEnd(layerId, rectangleIndex,
                x, y, lat, lng, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Carries the flag and the four bound values, again south-west first, with no position.
        /// </summary>
        public void RaiseMapRectangleEditableChangedEvent(string layerId, int rectangleIndex,
            bool editable, double swLat, double swLng, double neLat, double neLng)
        {
            _host.FeatureLayerCollection.OnRectangleEditableChanged(layerId,
                rectangleIndex, editable, swLat, swLng, neLat, neLng);
        }

        /// <summary>
        /// Lookup results arrive as an integer status plus a string. Both go to the host untouched,
        /// so decoding the status and reading the string happen in HandleGeocodeResponse and the
        /// other Handle methods.
        /// </summary>
        public void RaiseMapGeocodingCompletedEvent(int status, string jsString)
        {
            _host.HandleGeocodeResponse(status, jsString);
        }

        public void RaiseMapReverseGeocodingCompletedEvent(int status, string jsString)
        {
            _host.HandleReverseGeocodeResponse(status, jsString);
        }

        /// <summary>
        /// Directions results use the same status-then-string shape as geocoding.
        /// </summary>
        public void RaiseMapDirectionsServiceCompletedEvent(int status, string jsString)
        {
            _host.HandleDirectionsResponse(status, jsString);
        }

        /// <summary>
        /// Autocomplete differs from the other lookup callbacks. The location arrives as two
        /// numbers and the address as plain text, and status comes last instead of first, so the
        /// forwarded order must stay lat, lng, formattedAddress, status.
        /// </summary>
        public void RaiseMapAutoCompleteEndEvent(double lat, double lng, string formattedAddress, int status)
        {
            _host.HandleAutoCompleteResponse(lat, lng, formattedAddress, status);
        }

        /// <summary>
        /// Elevation, place search and place details pass the string as resultString. Each goes to
        /// its own host handler.
        /// </summary>
        public void RaiseMapElevationCompletedEvent(int status, string resultString)
        {
            _host.HandleElevationResponse(status, resultString);
        }

        public void RaiseMapPlaceSearchServiceCompletedEvent(int status, string resultString)
        {
            _host.HandlePlacesResponse(status, resultString);
        }

        public void RaiseMapPlaceDetailsServiceCompletedEvent(int status, string resultString)
        {
            _host.HandlePlaceDetailsResponse(status, resultString);
        }

        /// <summary>
        /// The KML callbacks route as follows. A click passes layerId and jsString to AddKmlLayer.
        /// A status change casts the status for AddKmlLayerWithStatus. A default-viewport change
        /// passes only layerId to AddKmlLayerByUrl.
        /// </summary>
        public void RaiseKmlClickEvent(string layerId, string jsString)
        {
            _host.AddKmlLayer(layerId, jsString);
        }

        /// <summary>
        /// The int-to-enum cast accepts any value, including codes with no named
        /// KmlLayerStatusOption member, and they are forwarded as they are.
        /// </summary>
        public void RaiseKmlStatusChangedEvent(string layerId, int status)
        {
            _host.AddKmlLayerWithStatus(layerId, (KmlLayerStatusOption)status);
        }

        /// <summary>
        /// Only the layer id is sent; no viewport values come with this callback.
        /// </summary>
        public void RaiseKmlDefaultViewportChangedEvent(string layerId)
        {
            _host.AddKmlLayerByUrl(layerId);
        }

        #endregion

        #region FeatureLayer

        /// <summary>
        /// Each clusterable layer type goes to its own FeatureLayerCollection handler. A
        /// featureLayerType that matches none of these nine members is dropped with no call and no
        /// error. A new layer type meant to take part in
        /// clustering needs a case here and in each cluster method below.
        /// </summary>
        public void RaiseFeatureClusteringBeginEvent(int featureLayerType, string layerId)
        {
            // The cast never throws, so an out-of-range integer reaches the switch and simply
            // falls past every case.
            switch (((EFeatureLayerType)featureLayerType))
            {
                case EFeatureLayerType.ClusterableIcon:
                    _host.FeatureLayerCollection.OnClusterableIconClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    _host.FeatureLayerCollection.OnClusterableCharPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    _host.FeatureLayerCollection.OnClusterableDotPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    _host.FeatureLayerCollection.OnClusterableIconPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    _host.FeatureLayerCollection.OnClusterableTextPinClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    _host.FeatureLayerCollection.OnClusterablePin1ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    _host.FeatureLayerCollection.OnClusterablePin2ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    _host.FeatureLayerCollection.OnClusterablePin3ClusteringBegin(layerId);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    _host.FeatureLayerCollection.OnClusterablePin4ClusteringBegin(layerId);
                    break;
            }
        }

        /// <summary>
        /// clustersStr is forwarded as received, together with layerId. As with clustering begin,
        /// the layer type only decides whether the call happens at all.
        /// </summary>
        public void RaiseFeatureClusteringEndEvent(int featureLayerType, string layerId, string clustersStr)
        {
            // Keep this case list identical to the begin method's. If the lists differ, a layer
            // can receive a begin without an end, or an end without a begin.
            switch (((EFeatureLayerType)featureLayerType))
            {
                case EFeatureLayerType.ClusterableIcon:
                    _host.FeatureLayerCollection.OnClusterableIconClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    _host.FeatureLayerCollection.OnClusterableCharPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    _host.FeatureLayerCollection.OnClusterableDotPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    _host.FeatureLayerCollection.OnClusterableIconPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    _host.FeatureLayerCollection.OnClusterableTextPinClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    _host.FeatureLayerCollection.OnClusterablePin1ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    _host.FeatureLayerCollection.OnClusterablePin2ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    _host.FeatureLayerCollection.OnClusterablePin3ClusteringEnd(layerId, clustersStr);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    _host.FeatureLayerCollection.OnClusterablePin4ClusteringEnd(layerId, clustersStr);
                    break;
            }
        }

        /// <summary>
        /// Cluster clicks carry clusterIndex and indexListString, which is deserialized as an int
        /// array of member indices. For example, "[3,7,12]" becomes int[] {3, 7, 12} and is handed
        /// on as a List&lt;int&gt; holding those three values. Parsing happens inside each case, so
        /// an unlisted layer type skips both the parse and the call.
        /// </summary>
        public void RaiseFeatureClusterMouseClickEvent(int featureLayerType, string layerId, int clusterIndex,
            string indexListString, double x, double y, double lat, double lng)
        {
            switch (((EFeatureLayerType)featureLayerType))
            {
                case EFeatureLayerType.ClusterableIcon:
                    _host.FeatureLayerCollection.OnClusterableIconClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    _host.FeatureLayerCollection.OnClusterableCharPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    _host.FeatureLayerCollection.OnClusterableDotPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    _host.FeatureLayerCollection.OnClusterableIconPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    _host.FeatureLayerCollection.OnClusterableTextPinClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    _host.FeatureLayerCollection.OnClusterablePin1ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    _host.FeatureLayerCollection.OnClusterablePin2ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    _host.FeatureLayerCollection.OnClusterablePin3ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    _host.FeatureLayerCollection.OnClusterablePin4ClusterMouseClick(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
            }
        }

        /// <summary>
        /// This mirrors the click method except for the targets, the mouse-over handlers, and the lack of
        /// a button value. The same index-list parsing and the same nine-type filter apply.
        /// </summary>
        public void RaiseFeatureClusterMouseOverEvent(int featureLayerType, string layerId, int clusterIndex,
            string indexListString, double x, double y, double lat, double lng)
        {
            switch (((EFeatureLayerType)featureLayerType))
            {
                case EFeatureLayerType.ClusterableIcon:
                    _host.FeatureLayerCollection.OnClusterableIconClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    _host.FeatureLayerCollection.OnClusterableCharPinClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    _host.FeatureLayerCollection.OnClusterableDotPinClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    _host.FeatureLayerCollection.OnClusterableIconPinClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    _host.FeatureLayerCollection.OnClusterableTextPinClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    _host.FeatureLayerCollection.OnClusterablePin1ClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    _host.FeatureLayerCollection.OnClusterablePin2ClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    _host.FeatureLayerCollection.OnClusterablePin3ClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    _host.FeatureLayerCollection.OnClusterablePin4ClusterMouseOver(layerId, clusterIndex, JsonHelper.Deserialize<int[]>(indexListString).ToList(), x, y, lat, lng);
                    break;
            }
        }

        #endregion

        #region DataLayer

        /// <summary>
        /// Data-layer callbacks go through _host.DataLayerService.DataLayer, which is read again on
        /// every call, so replacing either on the host redirects later callbacks. Each feature
        /// comes as an id plus two strings, extendedGeometryJsonStr and propertiesJsonStr, both
        /// passed on unparsed.
        /// </summary>
        public void RaiseDataLayerAddFeatureEvent(string extendedGeometryJsonStr, string id, string propertiesJsonStr)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureAdd(extendedGeometryJsonStr, id, propertiesJsonStr);
        }

        /// <summary>
        /// Removal sends the same three values as addition, in the same order.
        /// </summary>
        public void RaiseDataLayerRemoveFeatureEvent(string extendedGeometryJsonStr, string id, string propertiesJsonStr)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureRemove(extendedGeometryJsonStr, id, propertiesJsonStr);
        }

        /// <summary>
        /// This is the only callback that converts the button: the integer is cast to
        /// MouseButtonOption before forwarding. The cast accepts any int, so an unknown code
        /// arrives as an unnamed enum value rather than as an error.
        /// </summary>
        public void RaiseDataLayerFeatureMouseClickEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng, int button)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseClick(extendedGeometryJsonStr, id,
                propertiesJsonStr, x, y, lat, lng, (MouseButtonOption)button);
        }

        /// <summary>
        /// Double click, down, out, over and up carry no button argument.
        /// </summary>
        public void RaiseDataLayerFeatureMouseDoubleClickEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseDoubleClick(extendedGeometryJsonStr, id,
                propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseDownEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseDown(extendedGeometryJsonStr, id,
                propertiesJsonStr, x, y, lat, lng);
        }

        /// <summary>
        /// Out and over are forwarded as separate calls. Pairing them to track hover state is left
        /// to the data layer.
        /// </summary>
        public void RaiseDataLayerFeatureMouseOutEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseOut
                (extendedGeometryJsonStr, id,
                    propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseOverEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseOver
                (extendedGeometryJsonStr, id,
                    propertiesJsonStr, x, y, lat, lng);
        }

        public void RaiseDataLayerFeatureMouseUpEvent(string extendedGeometryJsonStr, string id,
            string propertiesJsonStr, double x, double y, double lat, double lng)
        {
            _host.DataLayerService.DataLayer.ForwardFeatureMouseUp(extendedGeometryJsonStr, id,
                propertiesJsonStr, x, y, lat, lng);
        }
        #endregion
    }
}
