/*
 * Exposes map autocomplete options and results through two bridges, and raises AutoCompleteEnd
 * when a lookup completes. Each option property keeps a cached field. Before the settings client
 * is initialized, getters return the cache and setters only update it. Afterwards, getters refresh
 * the cache from the bridge and setters write through to it. The count properties follow the same
 * read pattern against the map bridge's wrapped object, and the removal methods make sure that
 * object is initialized before calling the bridge.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Places;
using System;

namespace Calvobex.GoogleMap.AutoComplete
{
    public class AutoCompleteService
    {
        /// <summary>
        /// Raised by RaiseAutoCompleteEnd with the lookup result.
        /// </summary>
        public event EventHandler<AutoCompleteEndEventArgs> AutoCompleteEnd;

        #region Fields

        private readonly MapBridge _MapBridge;
        private readonly BridgeSettings _BridgeSettings;

        #region Options

        private bool _FindAddressEnable;
        private bool _DrawFoundAddresEnable;
        private int _FoundAddressCount;

        private bool _FindRouteEnable;
        private bool _DrawFoundRouteEnable;
        private int _FoundRouteCount;
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Starting values are address finding and drawing on, route finding and drawing off, and
        /// both counts zero; the getters return these until initialization.
        /// </summary>
        internal AutoCompleteService(MapBridge mapBridge, BridgeSettings bridgeSettings)
        {
            _MapBridge = mapBridge;
            _BridgeSettings = bridgeSettings;
            _FindAddressEnable = true;
            _DrawFoundAddresEnable = true;
            _FoundAddressCount = 0;
            _FindRouteEnable = false;
            _DrawFoundRouteEnable = false;
            _FoundRouteCount = 0;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the event args from raw values. The integer status is cast straight to
        /// PlacesQueryStatusOption, so a number with no matching member still passes through as
        /// that enum type. With no subscribers, nothing is built.
        /// </summary>
        internal void RaiseAutoCompleteEnd(double lat, double lng, string formattedAddress, int status)
        {
            if (AutoCompleteEnd == null)
                return;

            AutoCompleteEnd.Invoke(this, new AutoCompleteEndEventArgs(new LatLng(lat, lng), formattedAddress, (PlacesQueryStatusOption)status));
        }

        #endregion

        #region Props

        /// <summary>
        /// Default Value = true;
        /// </summary>
        public bool FindAddressEnable
        {
            get
            {
                // Before initialization the bridge is not asked, and the cached value, initially
                // true, is returned.
                if (!_BridgeSettings.Client.IsInitialized)
                    return _FindAddressEnable;

                // Once initialized, each read also refreshes the cache with the bridge's value.
                return _FindAddressEnable = _BridgeSettings.GetFindAddressEnable();
            }
            set
            {
                // The cache is updated first, so a value set before initialization is kept
                // locally; it is pushed to the bridge only if the client is already initialized.
                _FindAddressEnable = value;

                if (_BridgeSettings.Client.IsInitialized)
                    _BridgeSettings.SetFindAddressEnable(_FindAddressEnable);
            }
        }

        public bool DrawFoundAddressEnable
        {
            get
            {
                if (!_BridgeSettings.Client.IsInitialized)
                    return _DrawFoundAddresEnable;

                return _DrawFoundAddresEnable = _BridgeSettings.GetDrawFoundAddressEnable();
            }
            set
            {
                _DrawFoundAddresEnable = value;

                if (_BridgeSettings.Client.IsInitialized)
                    _BridgeSettings.SetDrawFoundAddressEnable(_DrawFoundAddresEnable);
            }
        }

        public int FoundAddressCount
        {
            get
            {
                // This count checks the map bridge's Wrapped object, not the settings client, and
                // has no setter; before initialization it returns the cached 0.
                if (!_MapBridge.Wrapped.IsInitialized)
                    return _FoundAddressCount;

                return _FoundAddressCount = _MapBridge.GetPadding();
            }
        }

        public bool FindRouteEnable
        {
            get
            {
                if (!_BridgeSettings.Client.IsInitialized)
                    return _FindRouteEnable;

                return _FindRouteEnable = _BridgeSettings.GetFindRouteEnable();
            }
            set
            {
                _FindRouteEnable = value;

                if (_BridgeSettings.Client.IsInitialized)
                    _BridgeSettings.SetFindRouteEnable(_FindRouteEnable);
            }
        }

        public bool DrawFoundRouteEnable
        {
            get
            {
                if (!_BridgeSettings.Client.IsInitialized)
                    return _DrawFoundRouteEnable;

                return _DrawFoundRouteEnable = _BridgeSettings.GetDrawFoundRouteEnable();
            }
            set
            {
                _DrawFoundRouteEnable = value;

                if (_BridgeSettings.Client.IsInitialized)
                    _BridgeSettings.SetDrawFoundRouteEnable(_DrawFoundRouteEnable);
            }
        }

        public int FoundRouteCount
        {
            get
            {
                if (!_MapBridge.Wrapped.IsInitialized)
                    return _FoundRouteCount;

                return _FoundRouteCount = _MapBridge.GetRotation();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// EnsureInitialized runs before the bridge call in each of these removal methods.
        /// </summary>
        public void RemoveAllFoundAddresses()
        {
            _MapBridge.Wrapped.EnsureInitialized();
            _MapBridge.Reset();
        }

        public void RemoveFoundAddress(int index)
        {
            _MapBridge.Wrapped.EnsureInitialized();
            // The index is passed on unchanged; no range check is made here.
            _MapBridge.SetPadding(index);
        }

        public void RemoveAllFoundRoutes()
        {
            _MapBridge.Wrapped.EnsureInitialized();
            _MapBridge.Refresh();
        }

        public void RemoveFoundRoute(int index)
        {
            _MapBridge.Wrapped.EnsureInitialized();
            _MapBridge.SetRotation(index);
        }

        #endregion
    }
}
