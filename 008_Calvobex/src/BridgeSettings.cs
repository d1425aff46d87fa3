/// <summary>
/// Exposes map feature switches as boolean get and set pairs over a BridgeBase. Each getter invokes
/// a named member with no arguments and unboxes the result to bool. Each setter invokes a different
/// member and passes the flag as the sole element of an argument array. No state is kept here
/// beyond the client, so every read goes through to the bridge.
/// </summary>
internal class BridgeSettings
{
    private BridgeBase client;
    internal BridgeBase Client { get { return client; } private set { client = value; } }

    /// <summary>
    /// The client is stored as given. It must be non-null before any getter or setter runs, because
    /// each of them dereferences it.
    /// </summary>
    internal BridgeSettings( BridgeBase client )
    {
      Client = client;
    }

    internal bool GetMap45DegreeImageryEnable( )
    {
      // The cast unboxes the returned object. A result that is not a boxed bool raises
      // InvalidCastException, and a null result raises NullReferenceException.
      return (bool)Client.InvokeMember( "egI" );
    }

    /// <summary>
    /// Reading and writing the same setting use different member names, here egI to read and fa to
    /// write, so renaming one side means checking its pair.
    /// </summary>
    internal void SetMap45DegreeImageryEnable( bool enabled )
    {
      // Nothing is returned, so whether the bridge applied the value can be checked by calling the
      // matching getter afterwards.
      Client.InvokeMember( "fa", new object[] { enabled } );
    }

    internal bool GetMapDoubleClickZoomEnable( )
    {
      return (bool)Client.InvokeMember( "ek" );
    }

    /// <summary>
    /// Setter member names run in sequence from fa for 45-degree imagery to ft for bicycling, one
    /// letter per setting in declaration order. Getter names follow no such order.
    /// </summary>
    internal void SetMapDoubleClickZoomEnable( bool enabled )
    {
      Client.InvokeMember( "fb", new object[] { enabled } );
    }

    internal bool GetMapDraggable( )
    {
      return (bool)Client.InvokeMember( "ko" );
    }

    internal void SetMapDraggable( bool enabled )
    {
      Client.InvokeMember( "fc", new object[] { enabled } );
    }

    internal bool GetMapKeyboardShortcutsEnable( )
    {
      return (bool)Client.InvokeMember( "hj" );
    }

    internal void SetMapKeyboardShortcutsEnable( bool enabled )
    {
      Client.InvokeMember( "fd", new object[] { enabled } );
    }

    internal bool GetMapTypeControlEnable( )
    {
      return (bool)Client.InvokeMember( "cB" );
    }

    internal void SetMapTypeControlEnable( bool enabled )
    {
      Client.InvokeMember( "fe", new object[] { enabled } );
    }

    internal bool GetMapOverviewControlEnable( )
    {
      return (bool)Client.InvokeMember( "bH" );
    }

    internal void SetMapOverviewControlEnable( bool enabled )
    {
      Client.InvokeMember( "ff", new object[] { enabled } );
    }

    internal bool GetMapPanControlEnable( )
    {
      return (bool)Client.InvokeMember( "ir" );
    }

    internal void SetMapPanControlEnable( bool enabled )
    {
      Client.InvokeMember( "fg", new object[] { enabled } );
    }

    internal bool GetMapRotateControlEnable( )
    {
      return (bool)Client.InvokeMember( "jm" );
    }

    internal void SetMapRotateControlEnable( bool enabled )
    {
      Client.InvokeMember( "fh", new object[] { enabled } );
    }

    internal bool GetMapScaleControlEnable( )
    {
      return (bool)Client.InvokeMember( "ck" );
    }

    internal void SetMapScaleControlEnable( bool enabled )
    {
      Client.InvokeMember( "fi", new object[] { enabled } );
    }

    internal bool GetMapScrollWheelEnable( )
    {
      return (bool)Client.InvokeMember( "iQ" );
    }

    internal void SetMapScrollWheelEnable( bool enabled )
    {
      Client.InvokeMember( "fj", new object[] { enabled } );
    }

    internal bool GetMapStreetViewControlEnable( )
    {
      return (bool)Client.InvokeMember( "dA" );
    }

    internal void SetMapStreetViewControlEnable( bool enabled )
    {
      Client.InvokeMember( "fk", new object[] { enabled } );
    }

    internal bool GetMapZoomControlEnable( )
    {
      return (bool)Client.InvokeMember( "gr" );
    }

    internal void SetMapZoomControlEnable( bool enabled )
    {
      Client.InvokeMember( "fl", new object[] { enabled } );
    }

    internal bool GetMapFullScreenControlEnable( )
    {
      return (bool)Client.InvokeMember( "cW" );
    }

    internal void SetMapFullScreenControlEnable( bool enabled )
    {
      Client.InvokeMember( "fm", new object[] { enabled } );
    }

    internal bool GetFindAddressEnable( )
    {
      return (bool)Client.InvokeMember( "cP" );
    }

    internal void SetFindAddressEnable( bool enabled )
    {
      Client.InvokeMember( "fn", new object[] { enabled } );
    }

    internal bool GetDrawFoundAddressEnable( )
    {
      return (bool)Client.InvokeMember( "dY" );
    }

    internal void SetDrawFoundAddressEnable( bool enabled )
    {
      Client.InvokeMember( "fo", new object[] { enabled } );
    }

    /// <summary>
    /// Route search and drawing of the found route are toggled through separate members, just as
    /// address search and its drawing are above.
    /// </summary>
    internal bool GetFindRouteEnable( )
    {
      return (bool)Client.InvokeMember( "jC" );
    }

    internal void SetFindRouteEnable( bool enabled )
    {
      Client.InvokeMember( "fp", new object[] { enabled } );
    }

    internal bool GetDrawFoundRouteEnable( )
    {
      return (bool)Client.InvokeMember( "jV" );
    }

    internal void SetDrawFoundRouteEnable( bool enabled )
    {
      Client.InvokeMember( "fq", new object[] { enabled } );
    }

    internal bool GetTrafficLayerEnable( )
    {
      return (bool)Client.InvokeMember( "gd" );
    }

    /// <summary>
    /// Traffic, transit and bicycling layers each have their own member pair, and nothing here
    /// clears one layer when another is set.
    /// </summary>
    internal void SetTrafficLayerEnable( bool enabled )
    {
      Client.InvokeMember( "fr", new object[] { enabled } );
    }

    internal bool GetTransitLayerEnable( )
    {
      return (bool)Client.InvokeMember( "eo" );
    }

    internal void SetTransitLayerEnable( bool enabled )
    {
      Client.InvokeMember( "fs", new object[] { enabled } );
    }

    internal bool GetBicyclingLayerEnable( )
    {
      return (bool)Client.InvokeMember( "hZ" );
    }

    internal void SetBicyclingLayerEnable( bool enabled )
    {
      // As with every setter here, the bool is boxed into a one-element array, which is the form
      // the two-argument InvokeMember overload takes.
      Client.InvokeMember( "ft", new object[] { enabled } );
    }
}
