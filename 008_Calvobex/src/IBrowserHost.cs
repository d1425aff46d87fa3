/*
 * COM interface with a method for each request: key input, host info, dialogs, activation, drop
 * targets, message translation, URLs and data objects. An object given to IHostSite.SetClientSite
 * can call back through it. The interface is declared IUnknown-based, so calls bind by vtable
 * slot. The method order must therefore match the native layout, and moving one method shifts
 * every later slot. PreserveSig makes each method return its status as a uint instead of throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[ComImport, Guid("bd3f23c0-d43e-11cf-893b-00aa00bdce1a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IBrowserHost
{
    // Methods
    [PreserveSig]
    uint ProcessKeyInput(uint p0, NativePoint p1, [MarshalAs(UnmanagedType.Interface)] object p2, [MarshalAs(UnmanagedType.Interface)] object p3);
    /// <summary>
    /// The caller supplies the DocHostUiInfo by ref and the implementer fills it in, so the
    /// struct's field layout must match what the caller expects.
    /// </summary>
    [PreserveSig]
    uint GetHostInfo(ref DocHostUiInfo p0);
    [PreserveSig]
    uint ShowHostDialog(uint p0, [MarshalAs(UnmanagedType.Interface)] object p1, [MarshalAs(UnmanagedType.Interface)] object p2, [MarshalAs(UnmanagedType.Interface)] object p3, [MarshalAs(UnmanagedType.Interface)] object p4);
    [PreserveSig]
    uint Activate();
    [PreserveSig]
    uint Deactivate();
    [PreserveSig]
    uint EnableModeless(bool p0);
    [PreserveSig]
    uint SetScrollbars(bool p0);
    [PreserveSig]
    uint OnFrameWindowActivate(bool p0);
    [PreserveSig]
    uint SetDropTarget(DropTargetHandle p0, [MarshalAs(UnmanagedType.Interface)] object p1, bool p2);
    [PreserveSig]
    uint TranslateMessage(ref Message p0, ref Guid p1, uint p2);
    [PreserveSig]
    uint GetOptionKeys([Out, MarshalAs(UnmanagedType.LPArray)] string[] p0, uint p1);
    [PreserveSig]
    uint ResolveMoniker([In, MarshalAs(UnmanagedType.Interface)] object p0, [MarshalAs(UnmanagedType.Interface)] out object p1);
    [PreserveSig]
    uint GetActiveObject([MarshalAs(UnmanagedType.IDispatch)] out object p0);
    /// <summary>
    /// The translated URL comes back through out p2, marshalled as a wide-character string pointer.
    /// </summary>
    [PreserveSig]
    uint TranslateUrl(uint p0, [MarshalAs(UnmanagedType.LPWStr)] string p1, [MarshalAs(UnmanagedType.LPWStr)] out string p2);
    /// <summary>
    /// A replacement data object, if any, is handed back through out p1.
    /// </summary>
    [PreserveSig]
    uint FilterDataObject(IDataObject p0, out IDataObject p1);
}
