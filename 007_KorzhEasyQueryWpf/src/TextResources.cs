/*
 * Gives the UI controls one shared set of localized messages. A static TextStorageMap is built
 * from the EQWPFMessages resources in this assembly, and every method reaches the default storage
 * through GetTexts and forwards the call to it. The loading methods therefore add to or override
 * the same texts that Get and Put work on. They should run before controls read their captions, or
 * those controls keep the texts they already fetched.
 */
using System.Globalization;
using System.IO;
using System.Resources;
using Korzh.Utils;

namespace Korzh.EasyQuery.Wpf {
    /// <summary>
    /// Class that provides access to localizable language resources of UI components.
    /// </summary>
    public static class TextResources {

        /// <summary>
        /// Created once in the static constructor and never reassigned, so every method works on
        /// the same map.
        /// </summary>
        static TextStorageMap textStorages;

        /// <summary>
        /// Binds the map to the messages resource base name and to the assembly that contains these
        /// controls.
        /// </summary>
        static TextResources() {
            textStorages = new TextStorageMap(
                "Korzh.EasyQuery.Wpf.EQWPFMessages", 
                typeof(TextResources).Assembly);
        }


        /// <summary>
        /// Returns the instance of global TextStorage.
        /// </summary>
        /// <param name="storageID">Not used.</param>
        /// <returns></returns>
        public static TextStorage GetTexts(string storageID = null) => textStorages.GetStorage(storageID);

        /// <summary>
        /// Loads language messages from the specified Resource Manager.
        /// </summary>
        /// <param name="resManager">Resource Manager.</param>
        public static void LoadFromResources(ResourceManager resManager) => GetTexts().LoadFromResources(resManager);

        /// <summary>
        /// Loads language messages from the specified properties file.
        /// </summary>
        /// <param name="path">Path to the resources file.</param>
        /// <param name="storage">Pass TextStorage if you want to load custom file into the local storage.</param>
        public static void LoadFromFile(string path, TextStorage storage = null) {
            // A null storage sends the file into the global storage used by Get. Passing a storage
            // loads the file only into that one.
            if (storage == null)
                storage = GetTexts();
            storage.LoadFromFile(path);
        }

        /// <summary>
        /// Loads language messages from the specified resources file mapped to the given culture.
        /// </summary>
        /// <param name="baseFileName">Base messages file name w/o locale abbreviature.</param>
        /// <param name="cultureInfo">Culture info.</param>
        /// <param name="fileExt">File extention.</param>
        public static void LoadFromFileForCulture(string baseFileName, CultureInfo cultureInfo = null, string fileExt = "properties") {
            GetTexts().LoadFromFileForCulture(baseFileName, cultureInfo, fileExt); 
        }

        /// <summary>
        /// Loads language messages from stream.
        /// </summary>
        /// <param name="stream">The stream with language messages in resources format.</param>
        public static void LoadFromStream(Stream stream) {
            GetTexts().LoadFromStream(stream);
        }

        /// <summary>
        /// Gets the specified localized message by its code.
        /// </summary>
        /// <param name="code">Message code.</param>
        /// <returns>Localized message with the specified code.</returns>
        public static string Get(string code) {
            // Each call resolves the default storage again, so it sees texts loaded or added with
            // Put earlier.
            return GetTexts().Get(code);
        }
        /// <summary>
        /// Adds new message to the resources. If message with the given code already exists it replaces existing value with the new one.
        /// </summary>
        /// <param name="code">Message code.</param>
        /// <param name="value">Message value.</param>
        public static void Put(string code, string value) {
            GetTexts().Put(code, value);
        }

        /// <summary>
        /// Reloads native resources of Korzh.EasyQuery library for the current thread culture.
        /// </summary>
        /// <param name="storageId">Storage id. I.e. language.</param>
        public static void ReloadNativeResources(string storageId = null) =>
            textStorages.ReloadNativeResources(storageId);
        
    }
}
