using Calvobex.GoogleMap.AutoComplete;
using Calvobex.GoogleMap.Directions;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Elevation;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.Events.WindowsForms;
using Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms;
using Calvobex.GoogleMap.Geocoding;
using Calvobex.GoogleMap.Geometry;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Calvobex.GoogleMap.Languages;
using Calvobex.GoogleMap.Math;
using Calvobex.GoogleMap.Places;
using Calvobex.GoogleMap.Kml;
using Calvobex.GoogleMap.Kml.Data;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calvobex.GoogleMap.Maps.WindowsForms
{
    /// <summary>
    /// The Map class provides a canvas for displaying a map.
    /// </summary>
    public class Map : UserControl, IMapOptions
    {
        private readonly ActionHandler eventHandlerMaps;
        private readonly WinFormsMapBridge webBrowserBridge;
        private readonly WebpageCallback webpageCallback;
        private readonly MapViewBinder googleMapRequest;
        private readonly MapBridge mapCommandService;
        private readonly GeocodingRequestSender geocodingRequestSender;
        private readonly DispatchWrapper directionsDispatcher;
        private readonly BridgeSettings uiCommandService;
        private readonly MapWindowBridge mapWindowBridge;
        private readonly DataLayer dataLayer;
        private readonly ElevationRequestSender elevationRequestSender;
        private readonly DynamicGeometry dynamicGeometry;
        private readonly RequestDispatcher requestDispatcher;

        private MapTypeIdOption mapTypeIdOption;
        private int mapZoom;
        private readonly LatLng mapCenter;
        private bool map45DegreeImageryEnable;
        private bool mapDoubleClickZoomEnable;
        private bool mapDraggable;
        private bool mapKeyboardShortcutsEnable;
        private bool mapTypeControlEnable;
        private bool mapOverviewControlEnable;
        private bool mapPanControlEnable;
        private bool mapRotateControlEnable;
        private bool mapScaleControlEnable;
        private bool mapScrollWheelEnable;
        private bool mapStreetViewControlEnable;
        private bool mapZoomControlEnable;
        private bool mapFullScreenControlEnable;

        private FeatureLayerCollection featureLayerCollection;
        private KmlLayerCollection kmlLayerCollection;
        private MathService mathService;
        private GeocodingService geocodingService;
        private DirectionsService directionsService;
        private ElevationService elevationService;
        private GeometryService geometryService;
        private PlacesService placesService;
        private AutoCompleteService autoCompleteService;
        private DataLayerService dataLayerService;
        private bool isMapInitialized;
        private ELanguage mapLanguage;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private WebBrowserControl webbrowser;
        private LocationInputPanel controlPanel;

        #region Event handlers

        /// <summary>
        /// Handler for the event that fires when the map is loaded.
        /// </summary>
        public event EventHandler<MapInitializedEventArgs> MapInitialized;

        /// <summary>
        /// Handler for the event that fires when the map "idles" after panning or zooming.
        /// </summary>
        public event EventHandler<MapIdleEventArgs> MapIdle;

        /// <summary>
        /// Handler for the event that fires when the map center property changes.
        /// </summary>
        public event EventHandler<MapCenterChangedEventArgs> MapCenterChanged;

        /// <summary>
        /// Handler for the event that fires when the map zoom property changes.
        /// </summary>
        public event EventHandler<MapZoomChangedEventArgs> MapZoomChanged;

        /// <summary>
        /// Handler for the event that fires when the map bounds property changes.
        /// </summary>
        public event EventHandler<MapBoundsChangedEventArgs> MapBoundsChanged;

        /// <summary>
        /// Handler for the event that fires when the mouse moves within the map.
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseMove;

        /// <summary>
        /// Handler for the event that fires when the mouse button is released within the map.
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseUp;

        /// <summary>
        /// Handler for the event that fires when the mouse button is pressed within the map.
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseDown;

        /// <summary>
        /// Handler for the event that fires when the DOM click event is fired within the map.
        /// </summary>
        public event EventHandler<MapMouseClickEventArgs> MapMouseClick;

        /// <summary>
        /// Handler for the event that fires when the DOM doubleclick event is fired within the map.
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseDoubleClick;

        /// <summary>
        /// Handler for the event that fires when the Internet connectivity of the map changes.
        /// </summary>
        public event EventHandler MapNoInternet;

        #endregion

        /// <summary>
        /// Gets the web browser that hosts the map.
        /// </summary>
        internal WebBrowser Browser
        {
            get
            {
                return webbrowser;
            }
        }

        /// <summary>
        /// Gets the panel shown above the map.
        /// </summary>
        internal LocationInputPanel Overlay
        {
            get
            {
                return controlPanel;
            }
        }

        /// <summary>
        /// Get or set the key that is specific to the Calvobex.GoogleMap assembly.
        /// </summary>
        public string CalvobexGoogleMapLicenseKey
        {
            get
            {
                return googleMapRequest.PrimaryText;
            }
            set
            {
                googleMapRequest.PrimaryText = value;
            }
        }

        /// <summary>
        /// Get or set the key that is specific to the web service.
        /// </summary>
        public string GoogleApiKey
        {
            get
            {
                return googleMapRequest.SecondaryText;
            }
            set
            {
                googleMapRequest.SecondaryText = value;
            }
        }

        /// <summary>
        /// Get or set the IP address of the proxy server.
        /// </summary>
        public string ProxyIp
        {
            get
            {
                return ProxySettings.ProxyServer;
            }
            set
            {
                ProxySettings.ProxyServer = value;
            }
        }

        /// <summary>
        /// Get or set the port number of the proxy server.
        /// </summary>
        public uint ProxyPort
        {
            get
            {
                return ProxySettings.ProxyPort;
            }
            set
            {
                ProxySettings.ProxyPort = value;
            }
        }

        /// <summary>
        /// Gets a collection of FeatureLayers for this instance of Map.
        /// </summary>
        public FeatureLayerCollection FeatureLayerCollection
        {
            get
            {
                return featureLayerCollection;
            }
            private set
            {
                featureLayerCollection = value;
            }
        }

        /// <summary>
        /// Gets a collection of KmlLayers for this instance of Map.
        /// </summary>
        public KmlLayerCollection KmlLayerCollection
        {
            get
            {
                return kmlLayerCollection;
            }
            private set
            {
                kmlLayerCollection = value;
            }
        }

        /// <summary>
        /// Gets the MathService class.
        /// </summary>
        public MathService MathService
        {
            get
            {
                return mathService;
            }
            private set
            {
                mathService = value;
            }
        }

        /// <summary>
        /// Gets the GeocodingService class.
        /// </summary>
        public GeocodingService GeocodingService
        {
            get
            {
                return geocodingService;
            }
            private set
            {
                geocodingService = value;
            }
        }

        /// <summary>
        /// Gets the DirectionsService class.
        /// </summary>
        public DirectionsService DirectionsService
        {
            get
            {
                return directionsService;
            }
            private set
            {
                directionsService = value;
            }
        }

        /// <summary>
        /// Gets the ElevationService class.
        /// </summary>
        public ElevationService ElevationService
        {
            get
            {
                return elevationService;
            }
            private set
            {
                elevationService = value;
            }
        }

        /// <summary>
        /// Gets the GeometryService class.
        /// </summary>
        public GeometryService GeometryService
        {
            get
            {
                return geometryService;
            }
            private set
            {
                geometryService = value;
            }
        }

        /// <summary>
        /// Gets the PlacesService class.
        /// </summary>
        public PlacesService PlacesService
        {
            get
            {
                return placesService;
            }
            private set
            {
                placesService = value;
            }
        }

        /// <summary>
        /// Gets the AutoCompleteService class.
        /// </summary>
        public AutoCompleteService AutoCompleteService
        {
            get
            {
                return autoCompleteService;
            }
            private set
            {
                autoCompleteService = value;
            }
        }

        /// <summary>
        /// Gets the DataLayerService class.
        /// </summary>
        public DataLayerService DataLayerService
        {
            get
            {
                return dataLayerService;
            }
            private set
            {
                dataLayerService = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the map is initialized.
        /// </summary>
        public bool IsMapInitialized
        {
            get
            {
                return isMapInitialized;
            }
            internal set
            {
                isMapInitialized = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the Internet is accessible.
        /// </summary>
        public bool IsConnectedToInternet
        {
            get
            {
                return ((BridgeBase)webBrowserBridge).IsConnectedToInternet;
            }
        }

        /// <summary>
        /// Get or set the language of the user for the data shown on the map.
        /// </summary>
        public ELanguage MapLanguage
        {
            get
            {
                return mapLanguage;
            }
            set
            {
                mapLanguage = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the map is available.
        /// </summary>
        public bool IsMapAvailable
        {
            get
            {
                return IsMapInitialized;
            }
        }

        /// <summary>
        /// Get or set the map type that is displayed.
        /// </summary>
        public MapTypeIdOption MapTypeId
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapTypeIdOption = mapCommandService.GetMapTypeId();
                }
                return mapTypeIdOption;
            }
            set
            {
                mapTypeIdOption = value;
                if (IsMapAvailable)
                {
                    mapCommandService.SetMapTypeId(value);
                }
            }
        }

        /// <summary>
        /// Get or set the zoom level for the map.
        /// </summary>
        public int MapZoom
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapZoom = mapCommandService.GetZoom();
                }
                return mapZoom;
            }
            set
            {
                if (value < 0)
                {
                    return;
                }
                mapZoom = value;
                if (IsMapAvailable)
                {
                    mapCommandService.SetZoom(mapZoom);
                }
            }
        }

        /// <summary>
        /// Get or set the latitude/longitude in degrees for the center of the map.
        /// </summary>
        public LatLng MapCenter
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapCenter.CopyFrom(mapCommandService.GetCenter());
                }
                return mapCenter;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                mapCenter.CopyFrom(value);
                if (IsMapAvailable)
                {
                    mapCommandService.SetCenter(mapCenter);
                }
            }
        }

        /// <summary>
        /// Get or set a value, if true, enables automatic switching to 45° view at certain zoom and rotation levels for supported satellite and hybrid imagery.
        /// </summary>
        public bool Map45DegreeImageryEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    map45DegreeImageryEnable = uiCommandService.GetMap45DegreeImageryEnable();
                }
                return map45DegreeImageryEnable;
            }
            set
            {
                map45DegreeImageryEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMap45DegreeImageryEnable(map45DegreeImageryEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to zoom in and out by double-clicking on the map.
        /// </summary>
        public bool MapDoubleClickZoomEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapDoubleClickZoomEnable = uiCommandService.GetMapDoubleClickZoomEnable();
                }
                return mapDoubleClickZoomEnable;
            }
            set
            {
                mapDoubleClickZoomEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapDoubleClickZoomEnable(mapDoubleClickZoomEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user could pan the map.
        /// </summary>
        public bool MapDraggable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapDraggable = uiCommandService.GetMapDraggable();
                }
                return mapDraggable;
            }
            set
            {
                mapDraggable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapDraggable(mapDraggable);
                }
            }
        }

        /// <summary>
        /// Get or set a value, if true, enables keyboard shortcuts.
        /// </summary>
        public bool MapKeyboardShortcutsEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapKeyboardShortcutsEnable = uiCommandService.GetMapKeyboardShortcutsEnable();
                }
                return mapKeyboardShortcutsEnable;
            }
            set
            {
                mapKeyboardShortcutsEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapKeyboardShortcutsEnable(mapKeyboardShortcutsEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the map type control.
        /// </summary>
        public bool MapTypeControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapTypeControlEnable = uiCommandService.GetMapTypeControlEnable();
                }
                return mapTypeControlEnable;
            }
            set
            {
                mapTypeControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapTypeControlEnable(mapTypeControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the overview control.
        /// </summary>
        public bool MapOverviewControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapOverviewControlEnable = uiCommandService.GetMapOverviewControlEnable();
                }
                return mapOverviewControlEnable;
            }
            set
            {
                mapOverviewControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapOverviewControlEnable(mapOverviewControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the pan control.
        /// </summary>
        public bool MapPanControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapPanControlEnable = uiCommandService.GetMapPanControlEnable();
                }
                return mapPanControlEnable;
            }
            set
            {
                mapPanControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapPanControlEnable(mapPanControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the rotate control.
        /// </summary>
        public bool MapRotateControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapRotateControlEnable = uiCommandService.GetMapRotateControlEnable();
                }
                return mapRotateControlEnable;
            }
            set
            {
                mapRotateControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapRotateControlEnable(mapRotateControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the scale control.
        /// </summary>
        public bool MapScaleControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapScaleControlEnable = uiCommandService.GetMapScaleControlEnable();
                }
                return mapScaleControlEnable;
            }
            set
            {
                mapScaleControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapScaleControlEnable(mapScaleControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to zoom in and out by scrolling the mouse wheel.
        /// </summary>
        public bool MapScrollWheelEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapScrollWheelEnable = uiCommandService.GetMapScrollWheelEnable();
                }
                return mapScrollWheelEnable;
            }
            set
            {
                mapScrollWheelEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapScrollWheelEnable(mapScrollWheelEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the Pegman control, which allows the user to enter Street View.
        /// </summary>
        public bool MapStreetViewControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapStreetViewControlEnable = uiCommandService.GetMapStreetViewControlEnable();
                }
                return mapStreetViewControlEnable;
            }
            set
            {
                mapStreetViewControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapStreetViewControlEnable(mapStreetViewControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the zoom control.
        /// </summary>
        public bool MapZoomControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapZoomControlEnable = uiCommandService.GetMapZoomControlEnable();
                }
                return mapZoomControlEnable;
            }
            set
            {
                mapZoomControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapZoomControlEnable(mapZoomControlEnable);
                }
            }
        }

        /// <summary>
        /// Get or set a value that indicates whether the display of the map allows the user to see the full screen control.
        /// </summary>
        public bool MapFullScreenControlEnable
        {
            get
            {
                if (IsMapAvailable)
                {
                    mapFullScreenControlEnable = uiCommandService.GetMapFullScreenControlEnable();
                }
                return mapFullScreenControlEnable;
            }
            set
            {
                mapFullScreenControlEnable = value;
                if (IsMapAvailable)
                {
                    uiCommandService.SetMapFullScreenControlEnable(mapFullScreenControlEnable);
                }
            }
        }

        /// <summary>
        /// Gets a CALVOBEX.GoogleMap.GeoData.LatLngBounds that contains the visible geographical area.
        /// </summary>
        public LatLngBounds MapBounds
        {
            get
            {
                if (IsMapAvailable)
                {
                    return mapCommandService.GetBounds();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a bitmap that represents the map.
        /// </summary>
        public Bitmap MapImage
        {
            get
            {
                if (IsMapAvailable)
                {
                    return mapCommandService.GetSnapshot();
                }
                return null;
            }
        }

        /// <summary>
        /// Initializes static objects of class Map.
        /// </summary>
        static Map()
        {
            try
            {
                BrowserEmulation.ApplyBrowserFeatures();
            }
            catch { }

            if (BridgeBase.ScriptBridge == null)
            {
                BridgeBase.ScriptBridge = new PinIconCache(DefaultConfig.DefaultProviderId);
            }
        }

        /// <summary>
        /// Initializes instances of class Map.
        /// </summary>
        public Map()
        {
            InitializeComponent();

            webBrowserBridge = new WinFormsMapBridge(this, DefaultConfig.DefaultOptions);
            eventHandlerMaps = new ActionHandler(EventHandlerMaps);
            controlPanel.Deserialize(DefaultConfig.DefaultOptions);

            webpageCallback = new WebpageCallback(this);
            webbrowser.ObjectForScripting = webpageCallback;
            webbrowser.AllowNavigation = true;
            webbrowser.IsWebBrowserContextMenuEnabled = false;

            googleMapRequest = new MapViewBinder(this, webBrowserBridge, DefaultConfig.DefaultOptions);
            mapCommandService = new MapBridge(webBrowserBridge);
            geocodingRequestSender = new GeocodingRequestSender(webBrowserBridge);
            directionsDispatcher = new DispatchWrapper(webBrowserBridge);
            uiCommandService = new BridgeSettings(webBrowserBridge);
            mapWindowBridge = new MapWindowBridge(this, DefaultConfig.DefaultOptions);
            dataLayer = new DataLayer(webBrowserBridge);
            elevationRequestSender = new ElevationRequestSender(webBrowserBridge);
            dynamicGeometry = new DynamicGeometry(webBrowserBridge);
            requestDispatcher = new RequestDispatcher(webBrowserBridge);

            MathService = new MathService(mapCommandService);
            GeocodingService = new GeocodingService(geocodingRequestSender);
            DirectionsService = new DirectionsService(directionsDispatcher);
            ElevationService = new ElevationService(elevationRequestSender);
            GeometryService = new GeometryService(dynamicGeometry);
            PlacesService = new PlacesService(requestDispatcher);
            AutoCompleteService = new AutoCompleteService(mapCommandService, uiCommandService);
            DataLayerService = new DataLayerService(uiCommandService, dataLayer);

            FeatureLayerCollection = new FeatureLayerCollection(webBrowserBridge);
            KmlLayerCollection = new KmlLayerCollection(webBrowserBridge);

            mapTypeIdOption = default(MapTypeIdOption);
            mapZoom = ResourceTable.GetInt(18);
            mapCenter = new LatLng(ResourceTable.GetDouble(4), ResourceTable.GetDouble(5));
            map45DegreeImageryEnable = true;
            mapDoubleClickZoomEnable = true;
            mapDraggable = true;
            mapKeyboardShortcutsEnable = true;
            mapTypeControlEnable = true;
            mapOverviewControlEnable = true;
            mapPanControlEnable = true;
            mapRotateControlEnable = true;
            mapScaleControlEnable = true;
            mapScrollWheelEnable = true;
            mapStreetViewControlEnable = true;
            mapZoomControlEnable = true;
            mapFullScreenControlEnable = true;

            Counter.Increment();
            IsMapInitialized = false;
            MapLanguage = ELanguage.EnglishUS;

            BridgeBase.ConnectivityChanged += new EventHandler(WebBrowserEventHandlerService_WebBrowserLoaded);
        }

        /// <summary>
        /// Executes a script function without arguments in the current document.
        /// </summary>
        /// <param name="script">The name of the script function to execute.</param>
        /// <returns>An object that contains the script's return value or null if the script has no return value.</returns>
        internal object InvokeScript(string script)
        {
            return webbrowser.Document.InvokeScript(script);
        }

        /// <summary>
        /// Calls an ECMAScript function with the given arguments and returns the result.
        /// </summary>
        /// <param name="name">The name of the function to execute in the HTML document.</param>
        /// <param name="args">The arguments to pass.</param>
        /// <returns>The object that the innermost script code returned to the enclosing HTML file, or null if the innermost script code does not return a value.</returns>
        internal object InvokeScriptWithArgs(string name, object[] args)
        {
            return webbrowser.Document.InvokeScript(name, args);
        }

        /// <summary>
        /// Gives an image of the current web browser control display area.
        /// </summary>
        /// <returns>A System.Drawing.Image representation of the current display area of the WebBrowser control.</returns>
        internal Image GetMapImage()
        {
            return ControlCaptureExtensions.CaptureWindowImage(webbrowser);
        }

        /// <summary>
        /// Clears the shared image cache.
        /// </summary>
        public static void ClearCache()
        {
            BridgeBase.ScriptBridge.ClearCache();
        }

        /// <summary>
        /// Starts again from the initial setup.
        /// </summary>
        public void StartOver()
        {
            FeatureLayerCollection.RemoveAll();

            IsMapInitialized = false;
            KmlLayerCollection.RemoveAll();
            DataLayerService.DataLayer.ClearDataFeatures();

            InitializeComponent2();
        }

        /// <summary>
        /// Boundaries are set to the map.
        /// </summary>
        /// <param name="bounds">The new viewport in LatLngBounds.</param>
        public void FitBounds(LatLngBounds bounds)
        {
            webBrowserBridge.EnsureInitialized();
            mapCommandService.SetBounds(bounds);
        }

        /// <summary>
        /// Changes the center with an animated pan to the map coordinates.
        /// </summary>
        /// <param name="bounds">The new viewport in LatLngBounds.</param>
        public void PanToBounds(LatLngBounds bounds)
        {
            webBrowserBridge.EnsureInitialized();
            mapCommandService.SetRestriction(bounds);
        }

        /// <summary>
        /// Refreshes the proxy settings.
        /// </summary>
        /// <returns>The result of applying the proxy settings.</returns>
        public bool RefreshProxySettings()
        {
            return ProxySettings.ApplyProxySettings();
        }

        /// <summary>
        /// Marks the map as initialized and raises the MapInitialized event.
        /// </summary>
        /// <param name="txtLat">The latitude of the map center.</param>
        /// <param name="txtLng">The longitude of the map center.</param>
        /// <param name="txtZoom">The zoom level of the map.</param>
        /// <param name="txtLatSW">The first coordinate of the visible bounds.</param>
        /// <param name="txtLngSW">The second coordinate of the visible bounds.</param>
        /// <param name="txtLatNE">The third coordinate of the visible bounds.</param>
        /// <param name="txtLngNE">The fourth coordinate of the visible bounds.</param>
        internal void RaiseMapInitialized(double txtLat, double txtLng, int txtZoom, double txtLatSW, double txtLngSW, double txtLatNE, double txtLngNE)
        {
            IsMapInitialized = true;

            if (MapInitialized == null)
            {
                return;
            }

            LatLng latLng = new LatLng(txtLat, txtLng);
            LatLngBounds bounds = new LatLngBounds(txtLatSW, txtLngSW, txtLatNE, txtLngNE);

            MapInitialized(this, new MapInitializedEventArgs(latLng, txtZoom, bounds));
        }

        /// <summary>
        /// Raises the MapIdle event.
        /// </summary>
        /// <param name="latitudine">The latitude of the map center.</param>
        /// <param name="longitudine">The longitude of the map center.</param>
        /// <param name="zoom">The level of magnification to use in a map.</param>
        /// <param name="northEast">The first coordinate of the visible bounds.</param>
        /// <param name="northEast1">The second coordinate of the visible bounds.</param>
        /// <param name="southWest">The third coordinate of the visible bounds.</param>
        /// <param name="southWest1">The fourth coordinate of the visible bounds.</param>
        internal void RaiseMapIdle(double latitudine, double longitudine, int zoom, double northEast, double northEast1, double southWest, double southWest1)
        {
            if (MapIdle == null)
            {
                return;
            }

            LatLng latLng = new LatLng(latitudine, longitudine);
            LatLngBounds latLngBounds = new LatLngBounds(northEast, northEast1, southWest, southWest1);

            MapIdle(this, new MapIdleEventArgs(latLng, zoom, latLngBounds));
        }

        /// <summary>
        /// Raises the MapCenterChanged event.
        /// </summary>
        /// <param name="theLatitude">The latitude of the new center.</param>
        /// <param name="theLongitude">The longitude of the new center.</param>
        internal void RaiseCenterChanged(double theLatitude, double theLongitude)
        {
            if (MapCenterChanged == null)
            {
                return;
            }

            LatLng latLng = new LatLng(theLatitude, theLongitude);
            MapCenterChanged(this, new MapCenterChangedEventArgs(latLng));
        }

        /// <summary>
        /// Raises the MapZoomChanged event.
        /// </summary>
        /// <param name="zoomValue">The level of magnification to use in a map.</param>
        internal void RaiseZoomChanged(int zoomValue)
        {
            if (MapZoomChanged == null)
            {
                return;
            }

            MapZoomChanged(this, new MapZoomChangedEventArgs(zoomValue));
        }

        /// <summary>
        /// Raises the MapBoundsChanged event.
        /// </summary>
        /// <param name="theLatitudeSW">The latitude of the southwest corner.</param>
        /// <param name="theLongitudeSW">The longitude of the southwest corner.</param>
        /// <param name="theLatitudeNE">The latitude of the northeast corner.</param>
        /// <param name="theLongitudeNE">The longitude of the northeast corner.</param>
        internal void RaiseBoundsChanged(double theLatitudeSW, double theLongitudeSW, double theLatitudeNE, double theLongitudeNE)
        {
            if (MapBoundsChanged == null)
            {
                return;
            }

            LatLngBounds latLngBounds = new LatLngBounds(theLatitudeSW, theLongitudeSW, theLatitudeNE, theLongitudeNE);
            MapBoundsChanged(this, new MapBoundsChangedEventArgs(latLngBounds));
        }

        /// <summary>
        /// Raises the MapMouseMove event.
        /// </summary>
        /// <param name="x">The horizontal pixel position of the mouse.</param>
        /// <param name="y">The vertical pixel position of the mouse.</param>
        /// <param name="latitude">The latitude under the mouse.</param>
        /// <param name="longitude">The longitude under the mouse.</param>
        internal void RaiseMouseMove(double x, double y, double latitude, double longitude)
        {
            if (MapMouseMove == null)
            {
                return;
            }

            MapMouseMove(this, new MapMouseEventArgs(new Point((int)x, (int)y), new LatLng(latitude, longitude)));
        }

        /// <summary>
        /// Raises the MapMouseUp event.
        /// </summary>
        /// <param name="x">The horizontal pixel position of the mouse.</param>
        /// <param name="y">The vertical pixel position of the mouse.</param>
        /// <param name="latitude">The latitude under the mouse.</param>
        /// <param name="longitude">The longitude under the mouse.</param>
        internal void RaiseMouseUp(double x, double y, double latitude, double longitude)
        {
            if (MapMouseUp == null)
            {
                return;
            }

            MapMouseUp(this, new MapMouseEventArgs(new Point((int)x, (int)y), new LatLng(latitude, longitude)));
        }

        /// <summary>
        /// Raises the MapMouseDown event.
        /// </summary>
        /// <param name="x">The horizontal pixel position of the mouse.</param>
        /// <param name="y">The vertical pixel position of the mouse.</param>
        /// <param name="latitude">The latitude under the mouse.</param>
        /// <param name="longitude">The longitude under the mouse.</param>
        internal void RaiseMouseDown(double x, double y, double latitude, double longitude)
        {
            if (MapMouseDown == null)
            {
                return;
            }

            MapMouseDown(this, new MapMouseEventArgs(new Point((int)x, (int)y), new LatLng(latitude, longitude)));
        }

        /// <summary>
        /// Raises the MapMouseClick event.
        /// </summary>
        /// <param name="x">The horizontal pixel position of the mouse.</param>
        /// <param name="y">The vertical pixel position of the mouse.</param>
        /// <param name="latitude">The latitude under the mouse.</param>
        /// <param name="longitude">The longitude under the mouse.</param>
        /// <param name="theButton">A value determines which button on the mouse that raised the event.</param>
        internal void RaiseMouseClick(double x, double y, double latitude, double longitude, int theButton)
        {
            if (MapMouseClick == null)
            {
                return;
            }

            MapMouseClick(this, new MapMouseClickEventArgs(new Point((int)x, (int)y), new LatLng(latitude, longitude), (MouseButtonOption)theButton));
        }

        /// <summary>
        /// Raises the MapMouseDoubleClick event.
        /// </summary>
        /// <param name="x">The horizontal pixel position of the mouse.</param>
        /// <param name="y">The vertical pixel position of the mouse.</param>
        /// <param name="latitude">The latitude under the mouse.</param>
        /// <param name="longitude">The longitude under the mouse.</param>
        internal void RaiseMouseDoubleClick(double x, double y, double latitude, double longitude)
        {
            if (MapMouseDoubleClick == null)
            {
                return;
            }

            MapMouseDoubleClick(this, new MapMouseEventArgs(new Point((int)x, (int)y), new LatLng(latitude, longitude)));
        }

        /// <summary>
        /// Passes a geocoding result to the GeocodingService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="placemarks">Defines the found location(s), specified as a string.</param>
        internal void RequestGeocode(int statusCode, string placemarks)
        {
            GeocodingService.RaiseGeocodingCompleted(statusCode, placemarks);
        }

        /// <summary>
        /// Passes a reverse geocoding result to the GeocodingService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="placemark">Defines the found location(s), specified as a string.</param>
        internal void RequestReverseGeocode(int statusCode, string placemark)
        {
            GeocodingService.RaiseReverseGeocodingCompleted(statusCode, placemark);
        }

        /// <summary>
        /// Passes a directions result to the DirectionsService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="directionsResults">The directions results, specified as a string.</param>
        internal void RequestDirections(int statusCode, string directionsResults)
        {
            DirectionsService.RaiseCompleted(statusCode, directionsResults);
        }

        /// <summary>
        /// Passes an autocomplete result to the AutoCompleteService.
        /// </summary>
        /// <param name="latitudine">The latitude of the request.</param>
        /// <param name="longitudine">The longitude of the request.</param>
        /// <param name="predictions">The predictions, specified as a string.</param>
        /// <param name="statusCode">The status code of the response.</param>
        internal void RequestAutoComplete(double latitudine, double longitudine, string predictions, int statusCode)
        {
            AutoCompleteService.RaiseAutoCompleteEnd(latitudine, longitudine, predictions, statusCode);
        }

        /// <summary>
        /// Passes an elevation result to the ElevationService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="elevationResults">The elevation results, specified as a string.</param>
        internal void RequestElevation(int statusCode, string elevationResults)
        {
            ElevationService.RaiseCompleted(statusCode, elevationResults);
        }

        /// <summary>
        /// Passes a place search result to the PlacesService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="placeResults">The place results, specified as a string.</param>
        internal void RequestPlacesSearch(int statusCode, string placeResults)
        {
            PlacesService.RaisePlaceSearchCompleted(statusCode, placeResults);
        }

        /// <summary>
        /// Passes a place details result to the PlacesService.
        /// </summary>
        /// <param name="statusCode">The status code of the response.</param>
        /// <param name="placeResults">The place details, specified as a string.</param>
        internal void RequestPlaceDetails(int statusCode, string placeResults)
        {
            PlacesService.RaisePlaceDetailsCompleted(statusCode, placeResults);
        }

        /// <summary>
        /// Passes a click on a KML layer to the KmlLayerCollection.
        /// </summary>
        /// <param name="layerid">The id of the layer.</param>
        /// <param name="urlString">The data of the click, specified as a string.</param>
        internal void AddKmlLayer(string layerid, string urlString)
        {
            KmlLayerCollection.RaiseClick(layerid, urlString);
        }

        /// <summary>
        /// Passes a status change of a KML layer to the KmlLayerCollection.
        /// </summary>
        /// <param name="layerid">The id of the layer.</param>
        /// <param name="status">A value in the KmlLayerStatusOption enumeration.</param>
        internal void AddKmlLayerWithStatus(string layerid, KmlLayerStatusOption status)
        {
            KmlLayerCollection.RaiseStatusChanged(layerid, status);
        }

        /// <summary>
        /// Passes a default viewport change of a KML layer to the KmlLayerCollection.
        /// </summary>
        /// <param name="layerid">The id of the layer.</param>
        internal void AddKmlLayerByUrl(string layerid)
        {
            KmlLayerCollection.RaiseDefaultViewportChanged(layerid);
        }

        private void WebBrowserEventHandlerService_WebBrowserLoaded(object sender, EventArgs e)
        {
            BeginInvoke(eventHandlerMaps);
        }

        private void EventHandlerMaps()
        {
            EventHandler handler = MapNoInternet;
            if (handler == null)
            {
                return;
            }
            handler(this, new EventArgs());
        }

        private void InitializeComponent2()
        {
            googleMapRequest.HideAndNotify();
        }

        private void Map_Load(object sender, EventArgs e)
        {
            ProxySettings.ApplyIfChanged();
            StartOver();
        }

        private void control_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webbrowser.ExecuteCommand(ResourceTable.GetInt(104));
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            webBrowserBridge.Surface.Release();

            if (Counter.Count != 0u)
            {
                Counter.Decrement();
                mapWindowBridge.RefreshOverlay();
            }
            if (Counter.Count == 0u)
            {
                ProxySettings.RestoreSavedProxy();
            }

            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            BridgeBase.ConnectivityChanged -= new EventHandler(WebBrowserEventHandlerService_WebBrowserLoaded);

            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione componenti

        /// <summary>
        /// Codice generato dalla Finestra di progettazione.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel.SuspendLayout();
            SuspendLayout();

            webbrowser = new WebBrowserControl();
            controlPanel = new LocationInputPanel();

            webbrowser.AllowWebBrowserDrop = false;
            webbrowser.Dock = DockStyle.Fill;
            webbrowser.ScriptErrorsSuppressed = true;
            webbrowser.ScrollBarsEnabled = false;
            webbrowser.IsWebBrowserContextMenuEnabled = false;
            webbrowser.Location = new System.Drawing.Point(2, 122);
            webbrowser.MinimumSize = new System.Drawing.Size(10, 10);
            webbrowser.Name = "webControl1";
            webbrowser.Size = new Size(279, 280);
            webbrowser.WebBrowserShortcutsEnabled = false;
            webbrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(control_DocumentCompleted);
            webbrowser.TabIndex = 0;

            controlPanel.TabIndex = 1;
            controlPanel.Location = new System.Drawing.Point(2, 2);
            controlPanel.Name = "controlPanel1";
            controlPanel.Dock = DockStyle.Fill;
            controlPanel.Size = new Size(279, 25);

            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(webbrowser, 0, 1);
            tableLayoutPanel.Controls.Add(controlPanel, 0, 0);
            tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.Size = new System.Drawing.Size(277, 278);
            tableLayoutPanel.TabIndex = 0;

            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(tableLayoutPanel);
            Name = "Map";
            Size = new System.Drawing.Size(277, 278);
            Load += new System.EventHandler(Map_Load);
            tableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
