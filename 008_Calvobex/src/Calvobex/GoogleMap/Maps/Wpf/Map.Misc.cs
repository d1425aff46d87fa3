/*
 * Adds pass-through members to the map control: two string properties forwarded to the host
 * bridge's label texts, the proxy address and port forwarded to ProxySettings, a static cache
 * clear on the shared script bridge, two bounds calls, and a reset that clears layers and data
 * features and then resets the view.
 */
using Calvobex.GoogleMap.GeoData;
namespace Calvobex.GoogleMap.Maps.Wpf;

public partial class Map
{
    public string CalvobexGoogleMapLicenseKey
    {
        get { return _googleMapManager.LabelText; }
        set { _googleMapManager.LabelText = value; }
    }

    public string GoogleApiKey
    {
        get { return _googleMapManager.AltLabelText; }
        set { _googleMapManager.AltLabelText = value; }
    }

    public string ProxyIp
    {
        get => ProxySettings.ProxyServer;
		set => ProxySettings.ProxyServer = value;
    }

    public uint ProxyPort
    {
        get => ProxySettings.ProxyPort;
		set => ProxySettings.ProxyPort = value;
    }

    public static void ClearCache()
    {
        // The script bridge is static, so this clears the cache shared by every Map instance.
        BridgeBase.ScriptBridge.ClearCache();
    }

    public void FitBounds(LatLngBounds bounds)
    {
        // EnsureInitialized runs before the map bridge is used; PanToBounds below calls
        // SetRestriction, not SetBounds.
        _coreUtilities.EnsureInitialized();
        _mapManager.SetBounds(bounds);
    }

    public void PanToBounds(LatLngBounds bounds)
    {
        _coreUtilities.EnsureInitialized();
        _mapManager.SetRestriction(bounds);
    }

    /// <summary>
    /// Clears the layers and data features and shows the map page again.
    /// </summary>
    public void StartOver()
    {
        FeatureLayerCollection.RemoveAll();

        // Clearing the flag makes the Map property getters return their cached fields until
        // RaiseMapInitialized sets it again.
        IsMapInitialized = false;
        KmlLayerCollection.RemoveAll();
        DataLayerService.DataLayer.ClearDataFeatures();

        ResetMapView();
    }

    public bool RefreshProxySettings()
    {
        return ProxySettings.ApplyProxySettings();
    }
}
