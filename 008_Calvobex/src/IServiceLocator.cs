/*
 * COM interface that takes two GUIDs by ref, returns an IDispatch object, and returns its status
 * code directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
internal interface IServiceLocator
{
    // Methods
    [PreserveSig]
    uint GetServiceObject([In] ref Guid p0, [In] ref Guid p1, [MarshalAs(UnmanagedType.IDispatch)] out object p2);
}
