/*
 * COM interface with one method that passes an IBrowserHost to a native object and returns its
 * status code directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[ComImport]
[Guid("3050f3f0-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IHostSite
{
    // Methods
    [PreserveSig]
    int SetClientSite(IBrowserHost p0);
}
