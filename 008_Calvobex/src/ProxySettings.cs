/*
 * Holds two proxy pairs: ProxyServer/ProxyPort, which callers want, and appliedServer/appliedPort,
 * the last pair urlmon accepted. ApplyProxySettings sends the wanted pair and records it only on
 * success. ApplyIfChanged calls it only when the pairs differ. RestoreSavedProxy switches to the
 * preconfigured settings and resets the recorded pair to null and 0.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Proxy of the maps' browser engine. The proxy is set for the process's URL moniker session
/// (urlmon), which the WebBrowser controls use; RestoreSavedProxy goes back to the system settings.
/// </summary>
internal static class ProxySettings
{
    private const int INTERNET_OPTION_PROXY = 38;
    private const int INTERNET_OPEN_TYPE_PRECONFIG = 0;
    private const int INTERNET_OPEN_TYPE_DIRECT = 1;
    private const int INTERNET_OPEN_TYPE_PROXY = 3;

    [StructLayout(LayoutKind.Sequential)]
    private struct INTERNET_PROXY_INFO
    {
        public int dwAccessType;
        public IntPtr lpszProxy;
        public IntPtr lpszProxyBypass;
    }

    [DllImport("urlmon.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int UrlMkSetSessionOption(int dwOption, IntPtr pBuffer, int dwBufferLength, int dwReserved);

    private static string appliedServer;
    private static uint appliedPort;

    internal static string ProxyServer { get; set; }

    internal static uint ProxyPort { get; set; }

    internal static bool ApplyProxySettings()
    {
        // An empty or null server means a direct connection; otherwise the proxy is written as
        // server:port, so host and 8080 give host:8080.
        bool applied = string.IsNullOrEmpty(ProxyServer)
            ? SetSessionProxy(INTERNET_OPEN_TYPE_DIRECT, null)
            : SetSessionProxy(INTERNET_OPEN_TYPE_PROXY, ProxyServer + ":" + ProxyPort);
        if (applied)
        {
            appliedServer = ProxyServer;
            appliedPort = ProxyPort;
        }
        return applied;
    }

    internal static void ApplyIfChanged()
    {
        // After RestoreSavedProxy, a null server with port 0 matches the reset pair, so nothing is
        // applied and the preconfigured settings stay.
        if (ProxyServer != appliedServer || ProxyPort != appliedPort)
            ApplyProxySettings();
    }

    internal static void RestoreSavedProxy()
    {
        if (SetSessionProxy(INTERNET_OPEN_TYPE_PRECONFIG, null))
        {
            appliedServer = null;
            appliedPort = 0;
        }
    }

    /// <summary>
    /// Both strings and the struct buffer are unmanaged allocations, freed in finally on success or
    /// failure. The method returns true only when UrlMkSetSessionOption returns 0 (S_OK).
    /// </summary>
    private static bool SetSessionProxy(int accessType, string proxy)
    {
        var info = new INTERNET_PROXY_INFO
        {
            dwAccessType = accessType,
            lpszProxy = proxy == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(proxy),
            lpszProxyBypass = Marshal.StringToHGlobalAnsi("local")
        };
        int size = Marshal.SizeOf(info);
        IntPtr buffer = Marshal.AllocCoTaskMem(size);
        try
        {
            Marshal.StructureToPtr(info, buffer, false);
            return UrlMkSetSessionOption(INTERNET_OPTION_PROXY, buffer, size, 0) == 0;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            Marshal.FreeCoTaskMem(buffer);
            if (info.lpszProxy != IntPtr.Zero) Marshal.FreeHGlobal(info.lpszProxy);
            Marshal.FreeHGlobal(info.lpszProxyBypass);
        }
    }
}
