namespace Calvobex.GoogleMap.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Calvobex.GoogleMap.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static byte[] ByteArray01 {
            get {
                object obj = ResourceManager.GetObject("ByteArray01", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray02 {
            get {
                object obj = ResourceManager.GetObject("ByteArray02", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray03 {
            get {
                object obj = ResourceManager.GetObject("ByteArray03", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray04 {
            get {
                object obj = ResourceManager.GetObject("ByteArray04", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray05 {
            get {
                object obj = ResourceManager.GetObject("ByteArray05", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray06 {
            get {
                object obj = ResourceManager.GetObject("ByteArray06", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray07 {
            get {
                object obj = ResourceManager.GetObject("ByteArray07", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray08 {
            get {
                object obj = ResourceManager.GetObject("ByteArray08", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray09 {
            get {
                object obj = ResourceManager.GetObject("ByteArray09", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray10 {
            get {
                object obj = ResourceManager.GetObject("ByteArray10", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray11 {
            get {
                object obj = ResourceManager.GetObject("ByteArray11", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray12 {
            get {
                object obj = ResourceManager.GetObject("ByteArray12", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray13 {
            get {
                object obj = ResourceManager.GetObject("ByteArray13", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray14 {
            get {
                object obj = ResourceManager.GetObject("ByteArray14", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray15 {
            get {
                object obj = ResourceManager.GetObject("ByteArray15", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray16 {
            get {
                object obj = ResourceManager.GetObject("ByteArray16", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray17 {
            get {
                object obj = ResourceManager.GetObject("ByteArray17", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray18 {
            get {
                object obj = ResourceManager.GetObject("ByteArray18", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray19 {
            get {
                object obj = ResourceManager.GetObject("ByteArray19", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray20 {
            get {
                object obj = ResourceManager.GetObject("ByteArray20", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray21 {
            get {
                object obj = ResourceManager.GetObject("ByteArray21", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray22 {
            get {
                object obj = ResourceManager.GetObject("ByteArray22", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray23 {
            get {
                object obj = ResourceManager.GetObject("ByteArray23", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray24 {
            get {
                object obj = ResourceManager.GetObject("ByteArray24", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray25 {
            get {
                object obj = ResourceManager.GetObject("ByteArray25", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray26 {
            get {
                object obj = ResourceManager.GetObject("ByteArray26", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray27 {
            get {
                object obj = ResourceManager.GetObject("ByteArray27", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray28 {
            get {
                object obj = ResourceManager.GetObject("ByteArray28", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray29 {
            get {
                object obj = ResourceManager.GetObject("ByteArray29", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray30 {
            get {
                object obj = ResourceManager.GetObject("ByteArray30", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray31 {
            get {
                object obj = ResourceManager.GetObject("ByteArray31", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] ByteArray32 {
            get {
                object obj = ResourceManager.GetObject("ByteArray32", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
