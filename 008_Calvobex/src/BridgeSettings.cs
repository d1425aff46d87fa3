internal class BridgeSettings
{
    private BridgeBase client;
    internal BridgeBase Client { get { return client; } private set { client = value; } }

    internal BridgeSettings( BridgeBase client )
    {
      Client = client;
    }

    internal bool GetToggle01( )
    {
      return (bool)Client.InvokeMember( "egI" );
    }

    internal void SetToggle01( bool enabled )
    {
      Client.InvokeMember( "fa", new object[] { enabled } );
    }

    internal bool GetToggle02( )
    {
      return (bool)Client.InvokeMember( "ek" );
    }

    internal void SetToggle02( bool enabled )
    {
      Client.InvokeMember( "fb", new object[] { enabled } );
    }

    internal bool GetToggle03( )
    {
      return (bool)Client.InvokeMember( "ko" );
    }

    internal void SetToggle03( bool enabled )
    {
      Client.InvokeMember( "fc", new object[] { enabled } );
    }

    internal bool GetToggle04( )
    {
      return (bool)Client.InvokeMember( "hj" );
    }

    internal void SetToggle04( bool enabled )
    {
      Client.InvokeMember( "fd", new object[] { enabled } );
    }

    internal bool GetToggle05( )
    {
      return (bool)Client.InvokeMember( "cB" );
    }

    internal void SetToggle05( bool enabled )
    {
      Client.InvokeMember( "fe", new object[] { enabled } );
    }

    internal bool GetToggle06( )
    {
      return (bool)Client.InvokeMember( "bH" );
    }

    internal void SetToggle06( bool enabled )
    {
      Client.InvokeMember( "ff", new object[] { enabled } );
    }

    internal bool GetToggle07( )
    {
      return (bool)Client.InvokeMember( "ir" );
    }

    internal void SetToggle07( bool enabled )
    {
      Client.InvokeMember( "fg", new object[] { enabled } );
    }

    internal bool GetToggle08( )
    {
      return (bool)Client.InvokeMember( "jm" );
    }

    internal void SetToggle08( bool enabled )
    {
      Client.InvokeMember( "fh", new object[] { enabled } );
    }

    internal bool GetToggle09( )
    {
      return (bool)Client.InvokeMember( "ck" );
    }

    internal void SetToggle09( bool enabled )
    {
      Client.InvokeMember( "fi", new object[] { enabled } );
    }

    internal bool GetToggle10( )
    {
      return (bool)Client.InvokeMember( "iQ" );
    }

    internal void SetToggle10( bool enabled )
    {
      Client.InvokeMember( "fj", new object[] { enabled } );
    }

    internal bool GetToggle11( )
    {
      return (bool)Client.InvokeMember( "dA" );
    }

    internal void SetToggle11( bool enabled )
    {
      Client.InvokeMember( "fk", new object[] { enabled } );
    }

    internal bool GetToggle12( )
    {
      return (bool)Client.InvokeMember( "gr" );
    }

    internal void SetToggle12( bool enabled )
    {
      Client.InvokeMember( "fl", new object[] { enabled } );
    }

    internal bool GetToggle13( )
    {
      return (bool)Client.InvokeMember( "cW" );
    }

    internal void SetToggle13( bool enabled )
    {
      Client.InvokeMember( "fm", new object[] { enabled } );
    }

    internal bool GetToggle14( )
    {
      return (bool)Client.InvokeMember( "cP" );
    }

    internal void SetToggle14( bool enabled )
    {
      Client.InvokeMember( "fn", new object[] { enabled } );
    }

    internal bool GetToggle15( )
    {
      return (bool)Client.InvokeMember( "dY" );
    }

    internal void SetToggle15( bool enabled )
    {
      Client.InvokeMember( "fo", new object[] { enabled } );
    }

    internal bool GetToggle16( )
    {
      return (bool)Client.InvokeMember( "jC" );
    }

    internal void SetToggle16( bool enabled )
    {
      Client.InvokeMember( "fp", new object[] { enabled } );
    }

    internal bool GetToggle17( )
    {
      return (bool)Client.InvokeMember( "jV" );
    }

    internal void SetToggle17( bool enabled )
    {
      Client.InvokeMember( "fq", new object[] { enabled } );
    }

    internal bool GetToggle18( )
    {
      return (bool)Client.InvokeMember( "gd" );
    }

    internal void SetToggle18( bool enabled )
    {
      Client.InvokeMember( "fr", new object[] { enabled } );
    }

    internal bool GetToggle19( )
    {
      return (bool)Client.InvokeMember( "eo" );
    }

    internal void SetToggle19( bool enabled )
    {
      Client.InvokeMember( "fs", new object[] { enabled } );
    }

    internal bool GetToggle20( )
    {
      return (bool)Client.InvokeMember( "hZ" );
    }

    internal void SetToggle20( bool enabled )
    {
      Client.InvokeMember( "ft", new object[] { enabled } );
    }
}
