/*
 * Defines the abstract bridge to a hosted map. Subclasses supply initialization and load state,
 * invocation of members by name, image capture and a pin event surface. The base class adds shared
 * static state. The connectivity event and the lazily created network list service are static, so
 * every instance shares them, while each instance owns its own label settings. Callers are
 * expected to run EnsureInitialized before work that needs the map.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

internal abstract class BridgeBase
{
    internal const int TimeoutMs = 3000;
    internal const string StatusKey = "\"Status\":";

    private static EventHandler connectivityChanged;
    private static NETWORKLIST.NetworkListManager networkListService;

    internal abstract bool IsInitialized { get; }
    internal abstract bool IsLoaded { get; }
    internal abstract object InvokeMember( string name );
    internal abstract object InvokeMember( string name, object[] arguments );
    internal abstract Image CaptureImage();
    internal abstract BitmapImage CaptureBitmap();
    internal abstract PinEventSource Surface { get; }

    /// <summary>
    /// Add and remove swap the shared delegate with a compare-exchange loop. Each pass builds a new
    /// combined delegate from the value last read. If another thread changed the field in the
    /// meantime, the loop rereads and retries, so no subscription is lost.
    /// </summary>
    internal static event EventHandler ConnectivityChanged
    {
      add
      {
        System.EventHandler current = connectivityChanged, original, combined;
        do
        {
          original = current;
          combined = (System.EventHandler)System.Delegate.Combine( original, value );
          current = System.Threading.Interlocked.CompareExchange( ref connectivityChanged, combined, original );
        } while ((object)original != (object)current);
      }
      remove
      {
        System.EventHandler current = connectivityChanged, original, combined;
        do
        {
          original = current;
          combined = (System.EventHandler)System.Delegate.Remove( original, value );
          current = System.Threading.Interlocked.CompareExchange( ref connectivityChanged, combined, original );
        } while ((object)original != (object)current);
      }
    }

    internal static NETWORKLIST.NetworkListManager NetworkListService { get { return networkListService; } private set { networkListService = value; } }

    private static TempImageCache scriptBridge;

    internal static TempImageCache ScriptBridge { get { return scriptBridge; } set { scriptBridge = value; } }

    private LabelSettings featureStore;
    internal LabelSettings FeatureStore { get { return featureStore; } private set { featureStore = value; } }

    protected BridgeBase()
    {
      // Each bridge instance gets a fresh LabelSettings, unlike the static service and cache
      // fields that all instances share.
      FeatureStore = new LabelSettings();
    }

    private static void OnNetworkConnectivityChanged( System.Guid networkId, NETWORKLIST.NLM_CONNECTIVITY connectivity )
    {
      if (((connectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0) || ((connectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0))
      {
        EventHandler handler = connectivityChanged;
        if ((handler == null ? false : true))
        {
          handler( null, new System.EventArgs() );
        }
      }
    }

    /// <summary>
    /// The network list service is created on the first read and then reused by every instance
    /// through the static field.
    /// </summary>
    internal bool IsConnectedToInternet { get { return (NetworkListService ?? (NetworkListService = new NETWORKLIST.NetworkListManager())).IsConnectedToInternet; } }

    internal void EnsureInitialized()
    {
      // This throws MapNotInitializedException instead of returning a flag, so a guarded call
      // stops before any member is invoked on the bridge.
      if (!this.IsInitialized)
      {
        throw new Calvobex.GoogleMap.Exceptions.MapNotInitializedException();
      }
    }
}
