/*
 * Lets host applications set the license key by forwarding reads and writes to
 * Korzh.EasyQuery.License.IntKey, and exposes that class's licence state.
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
        /// The licence state, read from Korzh.EasyQuery.License (QueryPanel checks these four).
        /// </summary>
        static public bool IsValid => Korzh.EasyQuery.License.IsValid;

        static public bool IsTrial => Korzh.EasyQuery.License.IsTrial;

        static public bool IsExpired => Korzh.EasyQuery.License.IsExpired;

        static public bool IsStart => Korzh.EasyQuery.License.IsStart;

        /// <summary>
        /// Runs before the first access to Key.
        /// </summary>
        static License() {
            EqVersionInfo._productNum = 244; 
        }

    }
}
