/*
 * Dual COM interface over an embedded browser's automation object, covering navigation, window
 * geometry, state queries, named properties and command execution. Early-bound calls go through
 * the vtable, so the declaration order must follow the native layout. Each DispId identifies the
 * member for late-bound callers. ExecWB takes a CommandIdOption and a CommandExecOption, and
 * QueryCommandStatus returns a CommandStateOption.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[ComImport, TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FOleAutomation), Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E")]
internal interface IWebBrowserDispatch
{
    // Methods
    [DispId(100)]
    void GoBack();
    [DispId(101)]
    void GoForward();
    [DispId(102)]
    void GoHome();
    [DispId(103)]
    void GoSearch();
    /// <summary>
    /// The four extra arguments are passed by ref, so each one needs a local variable even when the
    /// caller has nothing to pass.
    /// </summary>
    [DispId(104)]
    void Navigate([In] string p0, [In] ref object p1, [In] ref object p2, [In] ref object p3, [In] ref object p4);
    [DispId(-550)]
    void Refresh();
    [DispId(105)]
    void Print([In] ref object p0);
    [DispId(106)]
    void ShowPrintPreview();
    // Properties
    [DispId(200)]
    object Application { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(201)]
    object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(202)]
    object Container { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(203)]
    object Document { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(204)]
    bool TopLevelContainer { get; }
    [DispId(205)]
    string Name { get; }
    [DispId(206)]
    int Left { get; set; }
    [DispId(207)]
    int Top { get; set; }
    [DispId(208)]
    int Width { get; set; }
    [DispId(209)]
    int Height { get; set; }
    [DispId(210)]
    string LocationUrl { get; }
    [DispId(211)]
    string LocationName { get; }
    [DispId(212)]
    bool Busy { get; }
    [DispId(300)]
    void Quit();
    [DispId(301)]
    void GetClientSize([Out] out int p0, [Out] out int p1);
    [DispId(302)]
    void PutProperty([In] string p0, [In] object p1);
    [DispId(303)]
    object GetProperty([In] string p0);
    // Properties
    [DispId(0)]
    string DefaultValue { get; }
    /// <summary>
    /// ReadyStateValue (DispId -515) and ReadyState (DispId -525) are separate dispatch members:
    /// the first returns an int, the second a WebBrowserReadyState.
    /// </summary>
    [DispId(-515)]
    int ReadyStateValue { get; }
    [DispId(400)]
    string Title { get; }
    [DispId(401)]
    string Encoding { get; }
    [DispId(402)]
    bool RegisterAsBrowser { get; set; }
    [DispId(403)]
    bool RegisterAsDropTarget { get; set; }
    [DispId(404)]
    string Theme { get; set; }
    [DispId(405)]
    int Scale { get; set; }
    [DispId(406)]
    bool Offline { get; set; }
    [DispId(407)]
    bool FullScreen { get; set; }
    [DispId(500)]
    void ExecuteCommand([In] ref object p0, [In] ref object p1, [In] ref object p2, [In] ref object p3, [In] ref object p4);
    /// <summary>
    /// The result is cast to CommandStateOption, so any bit other than Supported (1) comes back as
    /// an unnamed enum value.
    /// </summary>
    [DispId(501)]
    CommandStateOption QueryCommandStatus([In] CommandIdOption p0);
    /// <summary>
    /// pvaOut is a raw IntPtr, so no output value is marshalled for the caller. Passing IntPtr.Zero
    /// sends a null pointer.
    /// </summary>
    [DispId(502)]
    void ExecWB([In] CommandIdOption cmdId, [In] CommandExecOption cmdexecopt, ref object pvaIn, IntPtr pvaOut);
    [DispId(503)]
    void ShowBrowserBar([In] ref object p0, [In] ref object p1, [In] ref object p2);
    [DispId(-525)]
    WebBrowserReadyState ReadyState { get; }
    [DispId(550)]
    bool ToolbarVisible { get; set; }
    [DispId(551)]
    bool Silent { get; set; }
    [DispId(552)]
    bool MenuBar { get; set; }
    [DispId(553)]
    bool AddressBar { get; set; }
    [DispId(554)]
    bool StatusBar { get; set; }
    [DispId(555)]
    bool Resizable { get; set; }
    [DispId(556)]
    bool TitleBar { get; set; }
}
