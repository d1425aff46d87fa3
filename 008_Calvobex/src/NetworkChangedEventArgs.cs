/*
 * Plain data holders for network status: connectivity flags, and event arguments pairing a
 * network's Guid with its NLM_CONNECTIVITY value from Network List Manager.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using NETWORKLIST;

internal class NetworkFlags
{
	internal bool IsOnline { get; set; }
	internal bool HasInternet { get; set; }
	internal bool HasLocalAccess { get; set; }

	public NetworkFlags()
	{
	}
}

internal class NetworkConnectivityEventArgs : EventArgs
{
	internal Guid NetworkId { get; set; }
	internal NLM_CONNECTIVITY Connectivity { get; set; }

	public NetworkConnectivityEventArgs()
	{
	}
}
