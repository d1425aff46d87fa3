/// <summary>
/// Forwards elevation requests to a BridgeBase client that is set once in the constructor. Each
/// request method turns its request into a string key with a builder, passing 0 as the builder's
/// first argument. It then calls InvokeMember on the client with a method name from
/// StringDecryptor.DecryptString and that key as the only argument.
/// </summary>
internal class ElevationRequestSender
{
	private BridgeBase client;

	internal BridgeBase Client
	{
		get
		{
			return client;
		}
		private set
		{
			client = value;
		}
	}

	internal ElevationRequestSender(BridgeBase bridge)
	{
		Client = bridge;
	}

	internal void RequestLocationElevation(Calvobex.GoogleMap.Elevation.LocationElevationRequest request)
	{
		string key = LocationKeyBuilder.BuildLocationKey(0, request);
		BridgeBase target = Client;
		string method = StringDecryptor.DecryptString("", 58268);
		object[] args = new object[1];
		args[0] = key;
		target.InvokeMember(method, args);
	}

	internal void RequestPathElevation(Calvobex.GoogleMap.Elevation.PathElevationRequest request)
	{
		string key = PathKeyBuilder.BuildPathKey(0, request);
		BridgeBase target = Client;
		string method = StringDecryptor.DecryptString("", 62342);
		object[] args = new object[1];
		args[0] = key;
		target.InvokeMember(method, args);
	}
}
