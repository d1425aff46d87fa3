/*
 * Implements the WPF map control, which hosts a page in a WebBrowser and reaches it through bridge
 * objects. The constructor builds one core bridge, hands it to every request sender and settings
 * bridge, wraps those in public services, and sets a WebpageCallback as the browser's scripting
 * object. Most map properties keep a cached field: while IsMapInitialized is false they read and
 * write only that field, and once RaiseMapInitialized sets the flag they also query and update the
 * live map. The internal Raise and Handle methods turn raw numbers and response strings into
 * routed events or pass them to the matching service. A shared reference count restores the saved
 * proxy when the last instance unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Calvobex.GoogleMap.AutoComplete;
using Calvobex.GoogleMap.DataLayers.Wpf;
using Calvobex.GoogleMap.Directions;
using Calvobex.GoogleMap.Elevation;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.Events.Wpf;
using Calvobex.GoogleMap.FeatureLayers.Collections.Wpf;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Calvobex.GoogleMap.Geocoding;
using Calvobex.GoogleMap.Geometry;
using Calvobex.GoogleMap.Kml;
using Calvobex.GoogleMap.Kml.Data;
using Calvobex.GoogleMap.Languages;
using Calvobex.GoogleMap.Math;
using Calvobex.GoogleMap.Places;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Controls.WebBrowser;
namespace Calvobex.GoogleMap.Maps.Wpf;

public partial class Map : UserControl, IMapOptions
{
    /// <summary>
    /// Identifiers for the map's routed events. Each is registered once in the static constructor
    /// with the Direct strategy, so only handlers attached to the Map itself run and nothing
    /// bubbles or tunnels.
    /// </summary>
    public static readonly RoutedEvent MapInitializedEvent;
    public static readonly RoutedEvent MapIdleEvent;
    public static readonly RoutedEvent MapCenterChangedEvent;
    public static readonly RoutedEvent MapZoomChangedEvent;
    public static readonly RoutedEvent MapBoundsChangedEvent;
    
    public static readonly RoutedEvent MapMouseMoveEvent;
    public static readonly RoutedEvent MapMouseUpEvent;
    public static readonly RoutedEvent MapMouseDownEvent;
    
    public static readonly RoutedEvent MapMouseClickEvent;
    public static readonly RoutedEvent MapMouseDoubleClickEvent;
    
    private readonly BrowserSiteHost _browserSiteHost;
    private readonly DialogLauncherPanel _overlayPanel;
    /// <summary>
    /// Reads and writes the on/off map options on the live map; the boolean properties below use it
    /// only while IsMapAvailable is true.
    /// </summary>
    private readonly BridgeSettings _propertyHandler;
    /// <summary>
    /// The constructor assigns this as the browser's ObjectForScripting, which exposes it to script
    /// running in the hosted page.
    /// </summary>
    private readonly WebpageCallback _webpageCallback;
    
    /// <summary>
    /// Core bridge created before every other bridge in the constructor, because each of the
    /// following senders and bridges is built on this one instance.
    /// </summary>
    private readonly WpfMapBridge _coreUtilities;
    private readonly MapBridge _mapManager;
    /// <summary>
    /// Backs the two string properties in Map.Misc and the view reset that StartOver performs
    /// through ResetMapView.
    /// </summary>
    private readonly MapHostBridge _googleMapManager;
    private readonly GeocodingRequestSender _geocodingSender;
    private readonly DispatchWrapper _dispatchWrapper;
    private readonly MapInfoWindow _infoWindow;
    private readonly DataLayer _dataLayer;
    private readonly ElevationRequestSender _elevationSender;
    private readonly DynamicGeometry _dynamicGeometry;
    private readonly RequestDispatcher _requestDispatcher;
    /// <summary>
    /// Cached map state. Each property stores its value here so it can be set and read before the
    /// map is initialized, and on every get refreshes it from the live map once the map is
    /// available.
    /// </summary>
    private MapTypeIdOption _mapTypeId;
    private int _mapZoom;
    
    /// <summary>
    /// Readonly and never replaced: MapCenter copies coordinates into this one instance, so a
    /// LatLng returned by the getter is the same object that later gets and sets overwrite.
    /// </summary>
    private readonly LatLng _mapCenter;
    private bool _bMap45DegreeImageryEnable;
    private bool _bMapDoubleClickZoomEnable;
    private bool _bMapDraggable;
    private bool _bMapKeyboardShortcutsEnable;
    private bool _bMapTypeControlEnable;
    private bool _bMapOverviewControlEnable;
    private bool _bMapPanControlEnable;
    private bool _bMapRotateControlEnable;
    private bool _bMapScaleControlEnable;
    private bool _bMapScrollWheelEnable;
    private bool _bMapStreetViewControlEnable;
    private bool _bMapZoomControlEnable;
    private bool _bMapFullScreenControlEnable;

    #region - Map Core - 

    internal WebBrowser Browser
    {
        get { return _webBrowser; }
    }

    internal DialogLauncherPanel OverlayPanel
    {
        get { return _overlayPanel; }
    }

	/// <summary>
    /// FeatureLayerCollection
    /// </summary>
    public FeatureLayerCollection FeatureLayerCollection { get; private set; }
    
    /// <summary>
    /// KmlLayerCollection
    /// </summary>
    public KmlLayerCollection KmlLayerCollection { get; private set; }

    /// <summary>
    /// MathService
    /// </summary>
    public MathService MathService { get; private set; }

    /// <summary>
    /// GeocodingService
    /// </summary>
    public GeocodingService GeocodingService { get; private set; }

    /// <summary>
    /// DirectionsService
    /// </summary>
    public DirectionsService DirectionsService { get; private set; }

    /// <summary>
    /// ElevationService
    /// </summary>
    public ElevationService ElevationService { get; private set; }

    /// <summary>
    /// GeometryService
    /// </summary>
    public GeometryService GeometryService { get; private set; }

    /// <summary>
    /// PlacesService
    /// </summary>
    public PlacesService PlacesService { get; private set; }

    /// <summary>
    /// AutoCompleteService
    /// </summary>
    public AutoCompleteService AutoCompleteService { get; private set; }

    /// <summary>
    /// DataLayerService
    /// </summary>
    public DataLayerService DataLayerService { get; private set; }
    
    /// <summary>
    /// Is the map initialized
    /// </summary>
    public bool IsMapInitialized { get; internal set; }

    /// <summary>
    /// Is connected to internet
    /// </summary>
    public bool IsConnectedToInternet
    {
        // Asked of the core bridge on each read; nothing is cached here.
        get { return _coreUtilities.IsConnectedToInternet; }
    }
    /// <summary>
    /// Set/get map language
    /// </summary>
    public Languages.ELanguage MapLanguage { get; set; }

    #endregion
    
    #region - Map Visual Attribute - 
    /// <summary>
    /// Returns whether map is available or not.  
    /// </summary>
    /// <remarks>
    /// If map is not initialized, it cannot be accessed.
    /// </remarks>
    public bool IsMapAvailable
    {
        // Only an alias of IsMapInitialized, which RaiseMapInitialized sets to true and StartOver
        // sets back to false; every live read or write below is gated on it.
        get => IsMapInitialized;
    }
    
    /// <summary>
    /// Returns or sets map type ID.
    /// </summary>
    /// <remarks>
    /// The default map type is ROADMAP.
    /// </remarks>
    public MapTypeIdOption MapTypeId
    {
        get
        {
            // While the map is available each get overwrites the cache with the live value, so a
            // type changed on the map itself shows up here. Otherwise the last stored value is
            // returned, Roadmap by default.
            if (IsMapAvailable)
            {
                _mapTypeId = _mapManager.GetMapTypeId();
            }
            return _mapTypeId;
        }
        set
        {
            // Stored first even when the map is unavailable, so the getter returns this value
            // until the map is initialized.
            _mapTypeId = value;
            if (IsMapAvailable)
            {
                _mapManager.SetMapTypeId(value);
            }
        }
    }
    /// <summary>
    /// Returns or sets map zoom level.
    /// </summary>
    /// <remarks>
    /// Zoom level must be int and >= 0.
    /// </remarks>
    public int MapZoom
    {
        get
        {
            if (IsMapAvailable)
            {
                _mapZoom = _mapManager.GetZoom();
            }
            return _mapZoom;
        }
        set
        {
            // Negative values are dropped without error. For example, setting -1 leaves both the
            // cache and the map at the previous zoom, while zero is accepted.
            if (value < 0) return;
            _mapZoom = value;
            if (IsMapAvailable)
            {
                _mapManager.SetZoom(_mapZoom);
            }
        }
    }
    /// <summary>
    /// Returns or sets map center.
    /// </summary>
    public LatLng MapCenter
    {
        get
        {
            if (IsMapAvailable)
            {
                // CopyFrom refreshes the cached instance in place instead of replacing it, which
                // keeps _mapCenter the same object.
                _mapCenter.CopyFrom(_mapManager.GetCenter());
            }
            return _mapCenter;
        }
        set
        {
            // A null center is ignored, leaving the cache and the map unchanged; otherwise its
            // coordinates go into the cached instance, which is what gets sent to the map.
            if (value == null) return;
            _mapCenter.CopyFrom(value);
            if (IsMapAvailable)
            {
                _mapManager.SetCenter(_mapCenter);
            }
        }
    }

    /// <summary>
    /// Returns or sets whether map 45 degrees imagery is enable.
    /// </summary>
    public bool Map45DegreeImageryEnable
    {
        get
        {
            // Same pattern as MapTypeId, as in each flag below: refresh the cache from the live
            // map when available, otherwise return the stored value, which is true by default.
            if (IsMapAvailable)
            {
                _bMap45DegreeImageryEnable = _propertyHandler.GetMap45DegreeImageryEnable();
            }
            return _bMap45DegreeImageryEnable;
        }
        set
        {
            // Kept even before initialization, so it is what the getter reports until the map
            // exists.
            _bMap45DegreeImageryEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMap45DegreeImageryEnable(_bMap45DegreeImageryEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map double click zoom is enable.
    /// </summary>
    public bool MapDoubleClickZoomEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapDoubleClickZoomEnable = _propertyHandler.GetMapDoubleClickZoomEnable();
            }
            return _bMapDoubleClickZoomEnable;
        }
        set
        {
            _bMapDoubleClickZoomEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapDoubleClickZoomEnable(_bMapDoubleClickZoomEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map draggable is enable.
    /// </summary>
    public bool MapDraggable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapDraggable = _propertyHandler.GetMapDraggable();
            }
            return _bMapDraggable;
        }
        set
        {
            _bMapDraggable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapDraggable(_bMapDraggable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map keyboard shortcuts is enable.
    /// </summary>
    public bool MapKeyboardShortcutsEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapKeyboardShortcutsEnable = _propertyHandler.GetMapKeyboardShortcutsEnable();
            }
            return _bMapKeyboardShortcutsEnable;
        }
        set
        {
            _bMapKeyboardShortcutsEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapKeyboardShortcutsEnable(_bMapKeyboardShortcutsEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map type control is enable.
    /// </summary>
    public bool MapTypeControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapTypeControlEnable = _propertyHandler.GetMapTypeControlEnable();
            }
            return _bMapTypeControlEnable;
        }
        set
        {
            _bMapTypeControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapTypeControlEnable(_bMapTypeControlEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map overview control is enable.
    /// </summary>
    public bool MapOverviewControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapOverviewControlEnable = _propertyHandler.GetMapOverviewControlEnable();
            }
            return _bMapOverviewControlEnable;
        }
        set
        {
            _bMapOverviewControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapOverviewControlEnable(_bMapOverviewControlEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map pan control is enable.
    /// </summary>
    public bool MapPanControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapPanControlEnable = _propertyHandler.GetMapPanControlEnable();
            }
            return _bMapPanControlEnable;
        }
        set
        {
            _bMapPanControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapPanControlEnable(_bMapPanControlEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map rotate control is enable.
    /// </summary>
    public bool MapRotateControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapRotateControlEnable = _propertyHandler.GetMapRotateControlEnable();
            }
            return _bMapRotateControlEnable;
        }
        set
        {
            _bMapRotateControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapRotateControlEnable(_bMapRotateControlEnable);
            }
        }
    }
    /// <summary>
    /// Returns or sets whether map scale control is enable.
    /// </summary>
    public bool MapScaleControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapScaleControlEnable = _propertyHandler.GetMapScaleControlEnable();
            }
            return _bMapScaleControlEnable;
        }
        set
        {
            _bMapScaleControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapScaleControlEnable(_bMapScaleControlEnable);
            }
        }
    }

    public bool MapScrollWheelEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapScrollWheelEnable = _propertyHandler.GetMapScrollWheelEnable();
            }
            return _bMapScrollWheelEnable;
        }
        set
        {
            _bMapScrollWheelEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapScrollWheelEnable(_bMapScrollWheelEnable);
            }
        }
    }

    public bool MapStreetViewControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                // This getter returns the assignment directly, unlike the other flags; the result
                // is the same freshly cached value.
                return _bMapStreetViewControlEnable = _propertyHandler.GetMapStreetViewControlEnable();
            }
            return _bMapStreetViewControlEnable;
        }
        set
        {
            _bMapStreetViewControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapStreetViewControlEnable(_bMapStreetViewControlEnable);
            }
        }
    }

    public bool MapZoomControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapZoomControlEnable = _propertyHandler.GetMapZoomControlEnable();
            }
            return _bMapZoomControlEnable;
        }
        set
        {
            _bMapZoomControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapZoomControlEnable(_bMapZoomControlEnable);
            }
        }
    }

    public bool MapFullScreenControlEnable
    {
        get
        {
            if (IsMapAvailable)
            {
                _bMapFullScreenControlEnable = _propertyHandler.GetMapFullScreenControlEnable();
            }
            return _bMapFullScreenControlEnable;
        }
        set
        {
            _bMapFullScreenControlEnable = value;
            if (IsMapAvailable)
            {
                _propertyHandler.SetMapFullScreenControlEnable(_bMapFullScreenControlEnable);
            }
        }
    }
    /// <summary>
    /// Returns map bounds. It will return null if map is not initialised.
    /// </summary>
    public LatLngBounds MapBounds
    {
        get
        {
            // There is no cached bounds value, so null is the only answer before initialization or
            // after StartOver.
            if (!IsMapAvailable) return null;
            return _mapManager.GetBounds();
        }
    }

    /// <summary>
    /// Returns map image. It will return null if map is not initialised.
    /// </summary>
    public BitmapImage MapImage
    {
        get
        {
            // Null while the map is unavailable; otherwise the image comes from the core bridge's
            // CaptureBitmap.
            if (!IsMapAvailable) return null;
            return _coreUtilities.CaptureBitmap();
        }
    }
    #endregion
    #region - Map Native Event Raisers - 
    #region MapInitialized Event
    /// <summary>
    /// Occurs one time only after the inner map is initialized.
    /// </summary>
    public event RoutedEventHandler MapInitialized
    {
        // Handlers go into WPF's routed-event handler store, keyed by the identifier registered in
        // the static constructor, rather than into a delegate field.
        add { AddHandler(MapInitializedEvent, value); }
        remove { RemoveHandler(MapInitializedEvent, value); }
    }
    #endregion
    #region MapIdle Event
    /// <summary>
    /// Occurs when the map state becomes idle after panning or zooming.
    /// </summary>
    public event RoutedEventHandler MapIdle
    {
        add { AddHandler(MapIdleEvent, value); }
        remove { RemoveHandler(MapIdleEvent, value); }
    }
    #endregion
    #region MapCenterChanged Event
    /// <summary>
    /// Occurs when map center changed.
    /// </summary>
    public event RoutedEventHandler MapCenterChanged
    {
        add { AddHandler(MapCenterChangedEvent, value); }
        remove { RemoveHandler(MapCenterChangedEvent, value); }
    }
    #endregion
    #region MapZoomChanged Event
    /// <summary>
    /// Occurs when map zoom changed.
    /// </summary>
    public event RoutedEventHandler MapZoomChanged
    {
        add { AddHandler(MapZoomChangedEvent, value); }
        remove { RemoveHandler(MapZoomChangedEvent, value); }
    }
    #endregion
    #region MapBoundsChanged Event
    /// <summary>
    /// Occurs when map bounds changed.
    /// </summary>
    public event RoutedEventHandler MapBoundsChanged
    {
        add { AddHandler(MapBoundsChangedEvent, value); }
        remove { RemoveHandler(MapBoundsChangedEvent, value); }
    }
    #endregion
    
    #region MapMouseMove Event
    /// <summary>
    /// Occurs when the DOM mousemove event is fired on the map.
    /// </summary>
    public event RoutedEventHandler MapMouseMove
    {
        add { AddHandler(MapMouseMoveEvent, value); }
        remove { RemoveHandler(MapMouseMoveEvent, value); }
    }
    #endregion
    #region MapMouseUp Event
    /// <summary>
    /// Occurs when the DOM mouseup event is fired on the map.
    /// </summary>
    public event RoutedEventHandler MapMouseUp
    {
        add { AddHandler(MapMouseUpEvent, value); }
        remove { RemoveHandler(MapMouseUpEvent, value); }
    }
    #endregion
    #region MapMouseDown Event
    /// <summary>
    /// Occurs when the DOM mousedown event is fired on the map.
    /// </summary>
    public event RoutedEventHandler MapMouseDown
    {
        add { AddHandler(MapMouseDownEvent, value); }
        remove { RemoveHandler(MapMouseDownEvent, value); }
    }
    #endregion
    #region MapMouseClick Event
    /// <summary>
    /// Occurs when the DOM click event is fired on the map
    /// </summary>
    public event RoutedEventHandler MapMouseClick
    {
        add { AddHandler(MapMouseClickEvent, value); }
        remove { RemoveHandler(MapMouseClickEvent, value); }
    }
    #endregion
    #region MapMouseDoubleClick Event
    /// <summary>
    /// Occurs when the DOM dblclick event is fired on the map.
    /// </summary>
    public event RoutedEventHandler MapMouseDoubleClick
    {
        add { AddHandler(MapMouseDoubleClickEvent, value); }
        remove { RemoveHandler(MapMouseDoubleClickEvent, value); }
    }
    #endregion
    #endregion

    static Map()
    {
        MapInitializedEvent = EventManager.RegisterRoutedEvent(Constants.MAP_INITIALIZED_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapIdleEvent = EventManager.RegisterRoutedEvent(Constants.MAP_IDLE_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapCenterChangedEvent = EventManager.RegisterRoutedEvent(Constants.MAP_CENTER_CHANGED_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapZoomChangedEvent = EventManager.RegisterRoutedEvent(Constants.MAP_ZOOM_CHANGED_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapBoundsChangedEvent = EventManager.RegisterRoutedEvent(Constants.MAP_BOUNDS_CHANGED_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
            
        MapMouseMoveEvent = EventManager.RegisterRoutedEvent(Constants.MAP_MOUSE_MOVE_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapMouseUpEvent = EventManager.RegisterRoutedEvent(Constants.MAP_MOUSE_UP_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapMouseDownEvent = EventManager.RegisterRoutedEvent(Constants.MAP_MOUSE_DOWN_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        
        MapMouseClickEvent = EventManager.RegisterRoutedEvent(Constants.MAP_MOUSE_CLICK_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));
        MapMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(Constants.MAP_MOUSE_DOUBLE_CLICK_EVENT_NAME, RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Map));

        // Any exception from ApplyBrowserFeatures is swallowed, so a failure there never stops the
        // type initializer and the events above stay registered.
        try
        {
            BrowserEmulation.ApplyBrowserFeatures();
        }
        catch
        {
        }
        // The script bridge is static and shared by all Map instances; it is created only when it
        // is still null, so only the first type initialization builds it.
        if (BridgeBase.ScriptBridge == null)
        {
            BridgeBase.ScriptBridge = new MarkerIconCache(DefaultConfig.DefaultProviderId);
        }
    }
    
    public Map()
    {
        // InitializeComponent runs first because the lines below use _layoutGrid and _webBrowser,
        // which it sets up.
        InitializeComponent();

        // Height and maximum height come from the same ResourceTable entry, so the panel cannot
        // grow past that height. It is placed in row 0 of the layout grid.
        _overlayPanel = new DialogLauncherPanel
        {
            Height = ResourceTable.GetDouble(3),
            MaxHeight = ResourceTable.GetDouble(3)
        };
        _layoutGrid.Children.Add(_overlayPanel);
        Grid.SetRow(_overlayPanel, 0);

        _browserSiteHost = new BrowserSiteHost(_webBrowser);
        // DefaultConfig.DefaultOptions is the same options object later given to the core bridge,
        // the host bridge and the info window.
        _overlayPanel.ExtractText(DefaultConfig.DefaultOptions);
        _coreUtilities = new WpfMapBridge(this, DefaultConfig.DefaultOptions);

        _webpageCallback = new WebpageCallback(this);
        _webBrowser.ObjectForScripting = _webpageCallback;
        _googleMapManager = new MapHostBridge(this, _coreUtilities, DefaultConfig.DefaultOptions);

        // Every bridge and sender shares the single _coreUtilities instance; the public services
        // created later wrap these objects rather than the browser.
        _mapManager = new MapBridge(_coreUtilities);
        _geocodingSender = new GeocodingRequestSender(_coreUtilities);
        _dispatchWrapper = new DispatchWrapper(_coreUtilities);
        _propertyHandler = new BridgeSettings(_coreUtilities);
        _infoWindow = new MapInfoWindow(this, DefaultConfig.DefaultOptions);
        _dataLayer = new DataLayer(_coreUtilities);
        _elevationSender = new ElevationRequestSender(_coreUtilities);
        _dynamicGeometry = new DynamicGeometry(_coreUtilities);
        _requestDispatcher = new RequestDispatcher(_coreUtilities);

        // Initial cached values used until the map reports initialization: Roadmap, a zoom and a
        // center read from ResourceTable, and every boolean option enabled.
        _mapTypeId = MapTypeIdOption.Roadmap;
        _mapZoom = ResourceTable.GetInt(18);
        _mapCenter = new LatLng(ResourceTable.GetDouble(4), ResourceTable.GetDouble(5));
        _bMap45DegreeImageryEnable = true;
        _bMapDoubleClickZoomEnable = true;
        _bMapDraggable = true;
        _bMapKeyboardShortcutsEnable = true;
        _bMapTypeControlEnable = true;
        _bMapOverviewControlEnable = true;
        _bMapPanControlEnable = true;
        _bMapRotateControlEnable = true;
        _bMapScaleControlEnable = true;
        _bMapScrollWheelEnable = true;
        _bMapStreetViewControlEnable = true;
        _bMapZoomControlEnable = true;
        _bMapFullScreenControlEnable = true;

        FeatureLayerCollection = new FeatureLayerCollection(this, _coreUtilities);
        KmlLayerCollection = new KmlLayerCollection(_coreUtilities);

        // MathService and AutoCompleteService both use _mapManager, and AutoCompleteService and
        // DataLayerService share the settings bridge.
        this.MathService = new MathService(_mapManager);
        this.GeocodingService = new GeocodingService(_geocodingSender);
        this.DirectionsService = new DirectionsService(_dispatchWrapper);
        this.ElevationService = new ElevationService(_elevationSender);
        this.GeometryService = new GeometryService(_dynamicGeometry);
        this.PlacesService = new PlacesService(_requestDispatcher);

        this.AutoCompleteService = new AutoCompleteService(_mapManager, _propertyHandler);
        this.DataLayerService = new DataLayerService(_propertyHandler, _dataLayer);
        // The default language is an integer from ResourceTable cast to ELanguage.
        MapLanguage = (Languages.ELanguage)ResourceTable.GetInt(12);

        // Loaded applies proxy changes and runs StartOver, and Unloaded releases resources. The
        // increment here is what lets OnUnloaded tell when the last Map is gone.
        Loaded += MapLoaded;
        Unloaded += OnUnloaded;
        ReferenceCounter.Increment();

        // The map stays unavailable until RaiseMapInitialized runs, so until then properties touch
        // only their cached fields.
        IsMapInitialized = false;
    }

    /// <summary>
    /// Runs a named function in the hosted page and returns whatever it gives back; the overload
    /// below also passes arguments.
    /// </summary>
    internal object InvokeScript(string scriptName)
    {
        return _webBrowser.InvokeScript(scriptName);
    }

    internal object InvokeScriptWithArgs(string scriptName, object[] args)
    {
        return _webBrowser.InvokeScript(scriptName, args);
    }

    internal BitmapImage CaptureScreenshot()
    {
        // Builds the image from the browser's window handle, not through page script.
        return IntPtrExtensions.ToBitmapImage(_webBrowser.Handle);
    }

    internal void RaiseMapInitialized(double lat, double lng, int zoom, double swLat, double swLng, double neLat, double neLng)
    {
        // The flag is set before the event is raised, so handlers already see IsMapAvailable as
        // true and their property reads reach the live map.
        IsMapInitialized = true;
        var center = new LatLng(lat, lng);
        var bounds = new LatLngBounds(swLat, swLng, neLat, neLng);
        RaiseEvent(new MapInitializedRoutedEventArgs(center, zoom, bounds, MapInitializedEvent));
    }

    internal void RaiseMapIdle(double lat, double lng, int zoom, double swLat, double swLng, double neLat, double neLng)
    {
        // Takes the same arguments as RaiseMapInitialized but leaves IsMapInitialized unchanged.
        var center = new LatLng(lat, lng);
        var bounds = new LatLngBounds(swLat, swLng, neLat, neLng);
        RaiseEvent(new MapIdleRoutedEventArgs(center, zoom, bounds, MapIdleEvent));
    }

    internal void RaiseMapCenterChanged(double lat, double lng)
    {
        var center = new LatLng(lat, lng);
        RaiseEvent(new MapCenterChangedRoutedEventArgs(center, MapCenterChangedEvent));
    }

    internal void RaiseMapZoomChanged(int zoom)
    {
        RaiseEvent(new MapZoomChangedRoutedEventArgs(zoom, MapZoomChangedEvent));
    }

    internal void RaiseMapBoundsChanged(double swLat, double swLng, double neLat, double neLng)
    {
        var bounds = new LatLngBounds(swLat, swLng, neLat, neLng);
        RaiseEvent(new MapBoundsChangedRoutedEventArgs(bounds, MapBoundsChangedEvent));
    }

    internal void RaiseMapMouseMove(double x, double y, double lat, double lng)
    {
        // The int casts truncate pixel coordinates toward zero before they are stored in the
        // Point. For example, x 12.7 and y -3.9 become 12 and -3.
        RaiseEvent(new MapMouseRoutedEventArgs(new Point((int)x, (int)y), new LatLng(lat, lng), MapMouseMoveEvent));
    }

    internal void RaiseMapMouseUp(double x, double y, double lat, double lng)
    {
        RaiseEvent(new MapMouseRoutedEventArgs(new Point((int)x, (int)y), new LatLng(lat, lng), MapMouseUpEvent));
    }

    internal void RaiseMapMouseDown(double x, double y, double lat, double lng)
    {
        RaiseEvent(new MapMouseRoutedEventArgs(new Point((int)x, (int)y), new LatLng(lat, lng), MapMouseDownEvent));
    }

    internal void RaiseMapMouseClick(double x, double y, double lat, double lng, int button)
    {
        // The numeric button code is cast straight to MouseButtonOption; this is the only mouse
        // event that carries a button.
        RaiseEvent(new MapMouseClickRoutedEventArgs(new Point((int)x, (int)y), new LatLng(lat, lng), (MouseButtonOption)button, MapMouseClickEvent));
    }

    internal void RaiseMapMouseDoubleClick(double x, double y, double lat, double lng)
    {
        RaiseEvent(new MapMouseRoutedEventArgs(new Point((int)x, (int)y), new LatLng(lat, lng), MapMouseDoubleClickEvent));
    }

    internal void HandleGeocodeResponse(int requestId, string response)
    {
        // Each response handler passes the request id and raw response string unchanged to the
        // service that owns that kind of request.
        GeocodingService.RaiseGeocodingCompleted(requestId, response);
    }

    internal void HandleReverseGeocodeResponse(int requestId, string response)
    {
        GeocodingService.RaiseReverseGeocodingCompleted(requestId, response);
    }

    internal void HandleDirectionsResponse(int requestId, string response)
    {
        DirectionsService.RaiseCompleted(requestId, response);
    }

    /// <summary>
    /// Argument order differs here: the coordinates come first and the request id last, which is
    /// the order RaiseAutoCompleteEnd takes.
    /// </summary>
    internal void HandleAutoCompleteResponse(double lat, double lng, string response, int requestId)
    {
        AutoCompleteService.RaiseAutoCompleteEnd(lat, lng, response, requestId);
    }

    internal void HandleElevationResponse(int requestId, string response)
    {
        ElevationService.RaiseCompleted(requestId, response);
    }

    internal void HandlePlacesResponse(int requestId, string response)
    {
        PlacesService.RaisePlaceSearchCompleted(requestId, response);
    }

    internal void HandlePlaceDetailsResponse(int requestId, string response)
    {
        PlacesService.RaisePlaceDetailsCompleted(requestId, response);
    }

    internal void AddKmlLayer(string layerId, string data)
    {
        // Passes the layer id and data to KmlLayerCollection.RaiseClick; this method adds no
        // layer.
        KmlLayerCollection.RaiseClick(layerId, data);
    }

    internal void AddKmlLayerWithStatus(string layerId, KmlLayerStatusOption status)
    {
        KmlLayerCollection.RaiseStatusChanged(layerId, status);
    }

    internal void AddKmlLayerByUrl(string layerId)
    {
        // Forwards only the layer id to RaiseDefaultViewportChanged.
        KmlLayerCollection.RaiseDefaultViewportChanged(layerId);
    }

    private void ResetMapView()
    {
        _googleMapManager.ResetView();
    }

    private void MapLoaded(object sender, RoutedEventArgs e)
    {
        // Proxy changes are applied first. StartOver then removes layers and data features, marks
        // the map uninitialized and resets the view, so every Loaded begins from an empty,
        // unavailable map.
        ProxySettings.ApplyIfChanged();
    	StartOver();
    }
    
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Releases the core bridge's surface and notifies the info window before the shared count
        // is decremented.
        _coreUtilities.Surface.Release();
        _infoWindow.OnNetworkChanged();
        ReferenceCounter.Decrement();
        // The saved proxy is restored only once no Map instance remains counted, so one control
        // unloading does not change the proxy for others still shown.
        if (ReferenceCounter.Count == 0)
        {
            ProxySettings.RestoreSavedProxy();
        }
    }
}
