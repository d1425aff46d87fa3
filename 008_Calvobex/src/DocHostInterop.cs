using System;
using System.Runtime.InteropServices;

// Interop types of the browser host interface IBrowserHost (the document host UI handler).

/// <summary>Flags the host reports in DocHostUiInfo.Flags.</summary>
[Flags]
internal enum DocHostFlags : uint
{
    None = 0
}

/// <summary>Host information filled in by IBrowserHost.GetHostInfo.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DocHostUiInfo
{
    internal uint Size;
    internal uint Flags;
    internal uint DoubleClick;
    internal IntPtr HostCss;
    internal IntPtr HostNamespace;
}

/// <summary>Border rectangle passed to the fourth-from-last slot of IBrowserHost.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DropTargetHandle
{
    internal int Left;
    internal int Top;
    internal int Right;
    internal int Bottom;
}

/// <summary>Delegate type of the dynamic call site cached in BrowserSiteHost.</summary>
internal delegate void SiteDelegate<T0, T1, T2, T3, T4, T5>(T0 site, T1 target, T2 arg1, T3 arg2, T4 arg3, ref T5 arg4);
