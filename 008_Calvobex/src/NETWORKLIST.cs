/*
 * Declares just enough of the Network List Manager to create it with new, which the CoClass
 * attribute maps to the NetworkListManagerClass COM object, and to read IsConnectedToInternet.
 */
using System;
using System.Runtime.InteropServices;

// COM interop declarations of the Windows Network List Manager (netprofm) that BridgeBase reads.
namespace NETWORKLIST
{
    [Flags]
    internal enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
    }

    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface INetworkListManager
    {
        /// <summary>
        /// Read by late binding through IDispatch with dispatch id 5, so no other member of the
        /// interface has to be declared.
        /// </summary>
        bool IsConnectedToInternet { [DispId(5)] get; }
    }

    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), CoClass(typeof(NetworkListManagerClass))]
    internal interface NetworkListManager : INetworkListManager
    {
    }

    [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    internal class NetworkListManagerClass
    {
    }
}
