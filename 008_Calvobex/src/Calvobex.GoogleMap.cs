/*
 * Writes per-program browser feature values into the current user's registry and hosts a WPF
 * WebBrowser through a custom UI-handler object. ApplyBrowserFeatures walks a state machine that
 * writes one or two named values per state, each named after the running executable's file name.
 * One of those values comes from GetEmulationValue, which reads the installed browser version from
 * the local machine registry. BrowserSiteHost is built around a WPF WebBrowser and subscribes to
 * its LoadCompleted event, so each loaded document gets this host as its client site.
 * ApplySilentMode can then push the SilentMode flag into a service object of the current document.
 * WebBrowserControl holds the native browser interface between attach and detach, so
 * ExecuteCommand can forward a number to ExecWB.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal static class BrowserEmulation
{
    /// <summary>
    /// Opens or creates the subkey made of a decrypted path prefix followed by featureName, then
    /// stores value under valueName; writing the same valueName again replaces the earlier value.
    /// The permission check and value kind both come from ResourceTable.
    /// </summary>
    private static void SetFeatureValue(string featureName, string valueName, uint value)
    {
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StringDecryptor.DecryptString("", 57428) + featureName, (Microsoft.Win32.RegistryKeyPermissionCheck)ResourceTable.GetInt(3));

            try
            {
                // Any failure here, such as access denied, propagates to the caller after the
                // finally block has disposed the key.
                key.SetValue(valueName, value, (Microsoft.Win32.RegistryValueKind)ResourceTable.GetInt(6));
            }

            finally
            {
                if (key != null)
                {
                    ((System.IDisposable)key).Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Derives a feature value from the browser's major version: the first dot-free segment of a
    /// version string is parsed, and its distance above the base from ResourceTable.GetInt(14)
    /// picks one of four table entries.
    /// </summary>
    private static uint GetEmulationValue()
    {
        int majorVersion = ResourceTable.GetInt(14);
        uint emulationValue;

        // The read-only open uses a decrypted key path; the permission check and rights are both
        // cast from the same table entry.
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecryptor.DecryptString("", 61348), (Microsoft.Win32.RegistryKeyPermissionCheck)ResourceTable.GetInt(1), (System.Security.AccessControl.RegistryRights)ResourceTable.GetInt(1));

        try
        {
            // Two value names are tried in turn; the second is read only when the first is absent.
            object versionValue = key.GetValue(StringDecryptor.DecryptString("", 63288));

            if (versionValue == null)
            {
                versionValue = key.GetValue(StringDecryptor.DecryptString("", 62641));

                if (versionValue == null)
                {
                    // Neither version value exists, so the method fails here instead of guessing;
                    // the exception leaves through the finally, which still disposes the key.
                    throw new System.ApplicationException(StringDecryptor.DecryptString("", 61843));
                }
            }

            string versionText = versionValue.ToString();
            // Builds a one-element separator array so that only the leading segment of the version
            // text is parsed.
            char[] separators = new char[ResourceTable.GetInt(1)];
            separators[ResourceTable.GetInt(0)] = (char)ResourceTable.GetInt(8);
            // TryParse always writes majorVersion, storing 0 when the segment is not an integer.
            int.TryParse(versionText.Split(separators)[ResourceTable.GetInt(0)], out majorVersion);
        }

        finally
        {
            if (key != null)
            {
                ((System.IDisposable)key).Dispose();
            }
        }

        // Fallback for any version whose offset from the base is outside 0 to 3.
        emulationValue = (uint)ResourceTable.GetInt(266);

        // Worked case: a major version two above the base gives offset 2 and selects entry 269,
        // while an offset of 5 or a negative offset keeps entry 266.
        switch (majorVersion - ResourceTable.GetInt(14))
        {
            case 0:
                emulationValue = (uint)ResourceTable.GetInt(267);
                break;

            case 1:
                emulationValue = (uint)ResourceTable.GetInt(268);
                break;

            case 2:
                emulationValue = (uint)ResourceTable.GetInt(269);
                break;

            case 3:
                emulationValue = (uint)ResourceTable.GetInt(270);
                break;
        }

        return emulationValue;
    }

    /// <summary>
    /// Writes the feature settings for the running executable by looping over a state variable b
    /// until the state reaching case 13 returns; this is the only way out apart from an exception
    /// thrown by a registry write.
    /// </summary>
    internal static void ApplyBrowserFeatures()
    {
        // Every feature value is named after the executable file name alone, without its
        // directory, so all copies of the program with that name share the settings.
        string a = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        int b = IndexedTypeSpec.ComputeSelector(84);

        // Each pass XORs b with GetInt(129) before dispatching on b + 124, so the literal a case
        // stores in b is not the next case number; the next case is that literal XORed with the
        // table value, plus 124.
        while (true)
        {
            b ^= ResourceTable.GetInt(129);

            switch (b + 124)
            {
                case 0:
                    {
                        // Apart from this write, the inner loop below decides whether b changes
                        // before the outer loop continues; case -116 reseeds b from
                        // ComputeSelector(90), and otherwise b keeps its current value.
                        SetFeatureValue(StringDecryptor.DecryptString("", 60402), a, (uint)ResourceTable.GetInt(1));

                        int e = IndexedTypeSpec.ComputeSelector(84);
                        bool done = false;

                        // The inner selector is XORed with GetInt(131) on every pass and exits
                        // only on -115; unmatched values are reseeded from ComputeSelector(84).
                        while (!done)
                        {
                            e ^= ResourceTable.GetInt(131);

                            switch (e)
                            {
                                case -118:
                                    e = -4;
                                    break;

                                case -117:
                                    SetFeatureValue(StringDecryptor.DecryptString("", 58612), a, (uint)ResourceTable.GetInt(1));
                                    e = -6;
                                    break;

                                case -116:
                                    b = IndexedTypeSpec.ComputeSelector(90);
                                    e = IndexedTypeSpec.ComputeSelector(91);
                                    break;

                                case -115:
                                    done = true;
                                    break;

                                default:
                                    e = IndexedTypeSpec.ComputeSelector(84);
                                    break;
                            }
                        }
                    }

                    break;

                case 1:
                    {
                        // Same structure as case 0, with its own XOR constant GetInt(133), its
                        // exit at -119, and its hand-off of b = -16 in case -120.
                        SetFeatureValue(StringDecryptor.DecryptString("", 57603), a, (uint)ResourceTable.GetInt(1));

                        int g = IndexedTypeSpec.ComputeSelector(71);
                        bool done = false;

                        while (!done)
                        {
                            g ^= ResourceTable.GetInt(133);

                            switch (g)
                            {
                                case -122:
                                    // Writes the same value name and value that case 3 also
                                    // writes, so reaching both leaves one stored value.
                                    SetFeatureValue(StringDecryptor.DecryptString("", 60090), a, (uint)ResourceTable.GetInt(1));
                                    g = -16;
                                    break;

                                case -121:
                                    g = -1;
                                    break;

                                case -120:
                                    b = -16;
                                    g = -15;
                                    break;

                                case -119:
                                    done = true;
                                    break;

                                default:
                                    g = IndexedTypeSpec.ComputeSelector(71);
                                    break;
                            }
                        }
                    }

                    break;

                case 2:
                    // From here on, each state writes a pair of features, each set to GetInt(0) or
                    // GetInt(1), and then names the next state.
                    SetFeatureValue(StringDecryptor.DecryptString("", 61895), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 61734), a, (uint)ResourceTable.GetInt(1));
                    b = -5;
                    break;

                case 3:
                    SetFeatureValue(StringDecryptor.DecryptString("", 59896), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 60090), a, (uint)ResourceTable.GetInt(1));
                    b = -1;
                    break;

                case 4:
                    b = -4;
                    break;

                case 5:
                    // The only feature whose value depends on the installed browser version;
                    // reading it can throw if neither version value is present.
                    SetFeatureValue(StringDecryptor.DecryptString("", 59725), a, GetEmulationValue());
                    SetFeatureValue(StringDecryptor.DecryptString("", 61957), a, (uint)ResourceTable.GetInt(1));
                    b = -2;
                    break;

                case 6:
                    SetFeatureValue(StringDecryptor.DecryptString("", 59394), a, (uint)ResourceTable.GetInt(1));
                    SetFeatureValue(StringDecryptor.DecryptString("", 61065), a, (uint)ResourceTable.GetInt(1));
                    b = -8;
                    break;

                case 7:
                    SetFeatureValue(StringDecryptor.DecryptString("", 60277), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 63312), a, (uint)ResourceTable.GetInt(0));
                    b = -14;
                    break;

                case 8:
                    SetFeatureValue(StringDecryptor.DecryptString("", 60536), a, (uint)ResourceTable.GetInt(1));
                    SetFeatureValue(StringDecryptor.DecryptString("", 62429), a, (uint)ResourceTable.GetInt(1));
                    b = -13;
                    break;

                case 9:
                    SetFeatureValue(StringDecryptor.DecryptString("", 60377), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 60446), a, (uint)ResourceTable.GetInt(1));
                    b = -6;
                    break;

                case 10:
                    SetFeatureValue(StringDecryptor.DecryptString("", 57849), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 60120), a, (uint)ResourceTable.GetInt(1));
                    b = -28;
                    break;

                case 11:
                    SetFeatureValue(StringDecryptor.DecryptString("", 61879), a, (uint)ResourceTable.GetInt(1));
                    SetFeatureValue(StringDecryptor.DecryptString("", 62354), a, (uint)ResourceTable.GetInt(0));
                    b = -15;
                    break;

                case 12:
                    SetFeatureValue(StringDecryptor.DecryptString("", 58025), a, (uint)ResourceTable.GetInt(0));
                    SetFeatureValue(StringDecryptor.DecryptString("", 61383), a, (uint)ResourceTable.GetInt(1));
                    b = -27;
                    break;

                // The single exit of the state machine.
                case 13:
                    return;

                default:
                    // Unrecognized states restart from the initial selector rather than ending the
                    // loop.
                    b = IndexedTypeSpec.ComputeSelector(84);
                    break;
            }
        }
    }
}

/// <summary>
/// Sequential layout keeps the two 32-bit fields in declaration order, X then Y, when the object is
/// marshalled to native code as a point.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal class NativePoint
{
    internal int X;
    internal int Y;
}

/// <summary>
/// UI-handler object for a WPF WebBrowser's document: it answers the document's callbacks with
/// fixed result codes from ResourceTable, reports HostFlags from GetHostInfo, and hands out the
/// browser's ObjectForScripting.
/// </summary>
internal class BrowserSiteHost : IBrowserHost
{
    private const uint S_OK = 0u;

    private const uint S_FALSE = 1u;

    private const uint E_NOTIMPL = 2147500033u;

    private System.Windows.Controls.WebBrowser browser;

    /// <summary>
    /// Copied into the Flags field by GetHostInfo each time the document asks for host information.
    /// </summary>
    private DocHostFlags hostFlags;

    /// <summary>
    /// Selects which of two results ProcessKeyInput returns.
    /// </summary>
    private bool suppressScriptErrors;

    /// <summary>
    /// Passed as the single argument of the member invoked by ApplySilentMode.
    /// </summary>
    private bool silentMode;

    internal System.Windows.Controls.WebBrowser Browser
    {
        get
        {
            return browser;
        }

        private set
        {
            browser = value;
        }
    }

    internal DocHostFlags HostFlags
    {
        get
        {
            return hostFlags;
        }

        private set
        {
            hostFlags = value;
        }
    }

    internal bool SuppressScriptErrors
    {
        get
        {
            return suppressScriptErrors;
        }

        private set
        {
            suppressScriptErrors = value;
        }
    }

    internal bool SilentMode
    {
        get
        {
            return silentMode;
        }

        private set
        {
            silentMode = value;
        }
    }

    /// <summary>
    /// Stores the browser, then runs a state machine over b, e, g and step that sets HostFlags,
    /// SuppressScriptErrors and SilentMode and subscribes OnLoadCompleted, returning when e is 123
    /// and b is 126.
    /// </summary>
    internal BrowserSiteHost(System.Windows.Controls.WebBrowser a)
    {
        Browser = a;

        int b = 0;
        int e = 0;
        int g = 0;
        int step = 0;

        // Step 3 dispatches on g + 123 after XORing g with GetInt(136), and step 6 dispatches on e
        // and then on b; each effectful branch stores a new literal in b and goes to step 4, which
        // XORs b with GetInt(132) to reach the next branch.
        while (true)
        {
            switch (step)
            {
                case 0:
                    b = ResourceTable.GetInt(20);
                    e = 6;
                    step = 1;
                    break;

                case 1:
                    e ^= ResourceTable.GetInt(133);
                    step = 2;
                    break;

                case 2:
                    g = IndexedTypeSpec.ComputeSelector(84);
                    step = 3;
                    break;

                case 3:
                    g ^= ResourceTable.GetInt(136);

                    switch (g + 123)
                    {
                        case 0:
                            step = 5;
                            break;

                        case 1:
                            step = 6;
                            break;

                        case 2:
                            g = -4;
                            break;

                        case 3:
                            step = 1;
                            break;

                        default:
                            step = 2;
                            break;
                    }

                    break;

                case 4:
                    b ^= ResourceTable.GetInt(132);
                    step = 5;
                    break;

                case 5:
                    e = ResourceTable.GetInt(2);
                    g = -13;
                    step = 3;
                    break;

                case 6:
                    switch (e)
                    {
                        case 123:
                            switch (b)
                            {
                                case 121:
                                    // Both booleans are set from whether the same table entry is
                                    // nonzero, so they start out equal.
                                    SuppressScriptErrors = ResourceTable.GetInt(0) != 0;
                                    b = 12;
                                    step = 4;
                                    break;

                                case 122:
                                    // Subscribing here makes OnLoadCompleted run after every
                                    // completed load, and that handler attaches this host to each
                                    // loaded document.
                                    a.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(OnLoadCompleted);
                                    b = 9;
                                    step = 4;
                                    break;

                                case 123:
                                    SilentMode = ResourceTable.GetInt(0) != 0;
                                    b = 13;
                                    step = 4;
                                    break;

                                case 124:
                                    b = 11;
                                    step = 4;
                                    break;

                                case 125:
                                    HostFlags = (DocHostFlags)ResourceTable.GetInt(271);
                                    b = ResourceTable.GetInt(35);
                                    step = 4;
                                    break;

                                case 126:
                                    return;

                                default:
                                    e = 4;
                                    step = 1;
                                    break;
                            }

                            break;

                        case 124:
                            step = 0;
                            break;

                        case 125:
                            e = 5;
                            step = 1;
                            break;

                        case 126:
                            step = 4;
                            break;

                        default:
                            g = IndexedTypeSpec.ComputeSelector(71);
                            step = 3;
                            break;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Each time a load finishes, this handler registers this host as the document's client site,
    /// then performs a dynamic call on an object read by reflection from the browser.
    /// </summary>
    private void OnLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        // The document exposes the client-site interface only when it is a document of the
        // expected kind; for other documents this step is skipped and the reflected call still
        // runs.
        IHostSite r = Browser.Document as IHostSite;

        if (r != null)
        {
            // The result code from SetClientSite is captured but not checked.
            int y = r.SetClientSite(this);
        }

        // Reads a field, named by a decrypted string, from the WPF WebBrowser instance with
        // binding flags from the table; the field's value is the target of the dynamic call below.
        object g = Browser.GetType().GetField(StringDecryptor.DecryptString("", 61929), (System.Reflection.BindingFlags)ResourceTable.GetInt(53)).GetValue(Browser);
        // Passed both as a plain argument and by reference, so the invoked member can write back
        // into i.
        int i = ResourceTable.GetInt(146);

        // The call site is built on the first load only and cached in a static field, so every
        // BrowserSiteHost instance shares it afterwards.
        if (BrowserSiteHost.CallSiteCache.InvokeSite == null)
        {
            // Describes the receiver plus four int arguments; the flags taken from the table
            // determine which arguments count as constants and which is passed by reference.
            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] argumentInfo = new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[ResourceTable.GetInt(12)];
            argumentInfo[ResourceTable.GetInt(0)] = Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create((Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags)ResourceTable.GetInt(0), (string)null);
            argumentInfo[ResourceTable.GetInt(1)] = Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create((Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags)ResourceTable.GetInt(2), (string)null);
            argumentInfo[ResourceTable.GetInt(3)] = Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create((Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags)ResourceTable.GetInt(2), (string)null);
            argumentInfo[ResourceTable.GetInt(2)] = Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create((Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags)ResourceTable.GetInt(1), (string)null);
            argumentInfo[ResourceTable.GetInt(6)] = Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create((Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags)ResourceTable.GetInt(31), (string)null);

            BrowserSiteHost.CallSiteCache.InvokeSite = System.Runtime.CompilerServices.CallSite<SiteDelegate<System.Runtime.CompilerServices.CallSite, object, int, int, int, int>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember((Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags)ResourceTable.GetInt(33), StringDecryptor.DecryptString("", 62136), (System.Collections.Generic.IEnumerable<System.Type>)null, typeof(BrowserSiteHost), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)argumentInfo));
        }

        // Invokes the member named in the binder on g with table entry 78, table entry 3, and i
        // twice, the last by reference; the return value is discarded.
        BrowserSiteHost.CallSiteCache.InvokeSite.Target.Invoke(BrowserSiteHost.CallSiteCache.InvokeSite, g, ResourceTable.GetInt(78), ResourceTable.GetInt(3), i, ref i);
    }

    /// <summary>
    /// Returns one of two table codes, depending only on SuppressScriptErrors; the key, point and
    /// object arguments are ignored.
    /// </summary>
    public uint ProcessKeyInput(uint a, NativePoint b, object e, object g)
    {
        if (!SuppressScriptErrors)
            return (uint)ResourceTable.GetInt(0);

        return (uint)ResourceTable.GetInt(1);
    }

    /// <summary>
    /// The native caller reads the struct back through the ref parameter, so only Flags and
    /// DoubleClick are filled and the other fields keep the caller's values.
    /// </summary>
    public uint GetHostInfo(ref DocHostUiInfo info)
    {
        info.Flags = (uint)HostFlags;
        info.DoubleClick = (uint)ResourceTable.GetInt(0);

        return (uint)ResourceTable.GetInt(0);
    }

    /// <summary>
    /// This method and the other callbacks below that return entry 272 give the same fixed code
    /// whatever the arguments.
    /// </summary>
    public uint ShowHostDialog(uint a, object b, object e, object g, object i)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint Activate()
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint Deactivate()
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint EnableModeless(bool a)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint SetScrollbars(bool a)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint OnFrameWindowActivate(bool a)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    public uint SetDropTarget(DropTargetHandle a, object b, bool e)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    /// <summary>
    /// Returns table entry 1 for every message without examining it.
    /// </summary>
    public uint TranslateMessage(ref System.Windows.Forms.Message a, ref System.Guid b, uint e)
    {
        return (uint)ResourceTable.GetInt(1);
    }

    public uint GetOptionKeys(string[] a, uint b)
    {
        return (uint)ResourceTable.GetInt(272);
    }

    /// <summary>
    /// Out parameters must be assigned before returning, so the object is set to null alongside the
    /// fixed code.
    /// </summary>
    public uint ResolveMoniker(object a, out object b)
    {
        b = null;

        return (uint)ResourceTable.GetInt(272);
    }

    /// <summary>
    /// Hands the document the same object that the WPF browser exposes to script, which may be null
    /// if ObjectForScripting was never set.
    /// </summary>
    public uint GetActiveObject(out object a)
    {
        a = Browser.ObjectForScripting;

        return (uint)ResourceTable.GetInt(0);
    }

    public uint TranslateUrl(uint a, string b, out string e)
    {
        e = null;

        return (uint)ResourceTable.GetInt(272);
    }

    public uint FilterDataObject(System.Windows.Forms.IDataObject a, out System.Windows.Forms.IDataObject b)
    {
        b = null;

        return (uint)ResourceTable.GetInt(272);
    }

    /// <summary>
    /// Requests a service object from the current document and, if one is returned, invokes a
    /// member on it with SilentMode as the only argument; it returns early when the document lacks
    /// IServiceLocator or the service lookup yields null.
    /// </summary>
    public void ApplySilentMode()
    {
        System.Guid e = default(System.Guid);
        object g = null;
        IServiceLocator a = Browser.Document as IServiceLocator;

        if (a == null)
        {
            return;
        }

        // The Guid constructor throws FormatException if the decrypted text is not in a GUID
        // format.
        System.Guid b = new System.Guid(StringDecryptor.DecryptString("", 57893));
        int i = ResourceTable.GetInt(0);
        int r = -6;
        int x = 0;
        int step = 0;

        // The state machine's real work sits in step 4, keyed by i, which sets the second GUID,
        // calls GetServiceObject, checks the result for null, and finally invokes the member;
        // steps 0 to 3 only rearrange r, x and i to choose the next branch.
        while (true)
        {
            switch (step)
            {
                case 0:
                    r ^= ResourceTable.GetInt(126);
                    x = IndexedTypeSpec.ComputeSelector(81);
                    step = 1;
                    break;

                case 1:
                    x ^= ResourceTable.GetInt(135);

                    switch (x)
                    {
                        case -122:
                            switch (r)
                            {
                                case -120:
                                    r = -7;
                                    step = 0;
                                    break;

                                case -119:
                                    i = ResourceTable.GetInt(0);
                                    r = -6;
                                    step = 0;
                                    break;

                                case -118:
                                    step = 4;
                                    break;

                                case -117:
                                    step = 2;
                                    break;

                                default:
                                    x = -14;
                                    break;
                            }

                            break;

                        case -121:
                            x = IndexedTypeSpec.ComputeSelector(84);
                            break;

                        case -120:
                            step = 3;
                            break;

                        case -119:
                            step = 0;
                            break;

                        default:
                            x = IndexedTypeSpec.ComputeSelector(81);
                            break;
                    }

                    break;

                case 2:
                    i ^= ResourceTable.GetInt(132);
                    step = 3;
                    break;

                case 3:
                    r = IndexedTypeSpec.ComputeSelector(91);
                    x = -13;
                    step = 1;
                    break;

                case 4:
                    switch (i)
                    {
                        case 118:
                            // Passes both GUIDs by reference together with an out slot for the
                            // service; e still holds the empty Guid unless branch 119 has already
                            // replaced it.
                            a.GetServiceObject(ref b, ref e, out g);
                            i = 14;
                            step = 2;
                            break;

                        case 119:
                            e = new System.Guid(StringDecryptor.DecryptString("", 62103));
                            i = ResourceTable.GetInt(1);
                            step = 2;
                            break;

                        case 120:
                            i = 15;
                            step = 2;
                            break;

                        case 121:
                            // A null service means the document offers nothing to configure, so
                            // the method stops without invoking anything.
                            if (g == null)
                            {
                                return;
                            }

                            i = 13;
                            step = 2;
                            break;

                        case 122:
                            System.Type obj = g.GetType();
                            string name = StringDecryptor.DecryptString("", 63358);
                            // Binding flags for the reflective call come from table entry 273, so
                            // they decide whether the name is resolved as a method or as a
                            // property setter.
                            int invokeAttr = ResourceTable.GetInt(273);
                            System.Reflection.Binder binder = (System.Reflection.Binder)null;
                            object target = g;
                            object[] args = new object[ResourceTable.GetInt(1)];
                            args[ResourceTable.GetInt(0)] = SilentMode;
                            obj.InvokeMember(name, (BindingFlags)invokeAttr, binder, target, args);

                            return;

                        default:
                            r = IndexedTypeSpec.ComputeSelector(112);
                            step = 0;
                            break;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Holds the one dynamic call site shared by all hosts; it is created lazily in
    /// OnLoadCompleted.
    /// </summary>
    private static class CallSiteCache
    {
        public static System.Runtime.CompilerServices.CallSite<SiteDelegate<System.Runtime.CompilerServices.CallSite, object, int, int, int, int>> InvokeSite;
    }
}

/// <summary>
/// WinForms WebBrowser that keeps the native browser interface while the underlying ActiveX control
/// is attached, so commands can be sent to it directly.
/// </summary>
internal class WebBrowserControl : System.Windows.Forms.WebBrowser
{
    private IWebBrowserDispatch _axIWebBrowser2;

    /// <summary>
    /// The base class performs its own attachment first; the cast then throws InvalidCastException
    /// if the native object does not implement IWebBrowserDispatch.
    /// </summary>
    protected override void AttachInterfaces(object nativeActiveXObject)
    {
        base.AttachInterfaces(nativeActiveXObject);

        _axIWebBrowser2 = (IWebBrowserDispatch)nativeActiveXObject;
    }

    protected override void DetachInterfaces()
    {
        // Clearing the reference after detaching means that later ExecuteCommand calls have no
        // interface to call into.
        base.DetachInterfaces();

        _axIWebBrowser2 = null;
    }

    /// <summary>
    /// Boxes the integer and passes it by reference to ExecWB, with the command id from table entry
    /// 78 and the option from entry 0.
    /// </summary>
    public void ExecuteCommand(int a)
    {
        object b = a;

        try
        {
            // Any exception thrown by this call, including the NullReferenceException raised when
            // no interface is attached, is caught and discarded, so the caller gets no sign of
            // failure.
            _axIWebBrowser2.ExecWB((CommandIdOption)ResourceTable.GetInt(78), (CommandExecOption)ResourceTable.GetInt(0), ref b, System.IntPtr.Zero);
        }

        catch
        {
        }
    }
}
