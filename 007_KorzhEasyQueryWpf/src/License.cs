/*
 * Lets host applications set the license key by forwarding reads and writes to
 * Korzh.EasyQuery.License.IntKey.
 */
using System.ComponentModel;

namespace Korzh.EasyQuery.Wpf {
    static public class License {

        static public string Key {
            get {
                return Korzh.EasyQuery.License.IntKey;
            }
            set {
                Korzh.EasyQuery.License.IntKey = value;
            }
        } 

        /// <summary>
        /// Runs before the first access to Key.
        /// </summary>
        static License() {
            EqVersionInfo._productNum = 244; 
        }

    }
}
