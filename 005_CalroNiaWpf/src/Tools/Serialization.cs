/*
 * Converts objects to and from XML strings with DataContractSerializer, XmlSerializer or
 * ExtendedXmlSerializer, and converts a DataTable together with its schema. The
 * ExtendedXmlSerializer pair shares GetSerializer, which builds a serializer once per type and
 * calling site and caches it for later calls. That serializer gets encryption support and a
 * Version converter added to its configuration. Readers are created with XmlResolver set to null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.Configuration;
using ExtendedXmlSerializer.ExtensionModel.Content;
using ExtendedXmlSerializer.ExtensionModel.Encryption;
using CalroNia.Wpf.Security;

namespace CalroNia.Wpf.Tools {
    public static class Serialization {
        /// <summary>Serialize the specified object.</summary>
        /// <param name="obj">Оbject to serialize.</param>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <returns>The serialized object.</returns>
        public static string DCSerialize<T>(T obj) {
            var knownTypes = new List<Type>();
            knownTypes.Add(typeof(List<string>));
            knownTypes.Add(typeof(Dictionary<string, string>));
            // The serializer is built for the runtime type of obj, so a null obj throws.
            // List<string> and Dictionary<string, string> are declared as known types so they can
            // appear where a member is typed more loosely.
            DataContractSerializer dcs = new DataContractSerializer(obj.GetType(), knownTypes);
            using (StringWriter textWriter = new StringWriter()) {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(textWriter)) {
                    dcs.WriteObject(xmlWriter, obj);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>Deserialize the specified object.</summary>
        /// <param name="serialized">Serialized object.</param>
        /// <typeparam name="T">The type of object to deserialize.</typeparam>
        /// <returns>The deserialized object.</returns>
        public static T DCDeserialize<T>(string serialized) {
            var knownTypes = new List<Type>();
            knownTypes.Add(typeof(List<string>));
            knownTypes.Add(typeof(Dictionary<string, string>));
            DataContractSerializer dcs = new DataContractSerializer(typeof(T), knownTypes);
            using (StringReader textReader = new StringReader(serialized)) {
                // With no resolver, external references in the document, such as external DTDs,
                // are not fetched.
                using (XmlTextReader xmlTextReader = new XmlTextReader(textReader) { XmlResolver = null }) {
                    return (T)dcs.ReadObject(xmlTextReader);
                }
            }
        }

        /// <summary>Serialize the specified object.</summary>
        /// <param name="obj">Оbject to serialize.</param>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <returns>The serialized object.</returns>
        public static string XMLSerialize<T>(T obj) {
            using (MemoryStream stream = new MemoryStream())
            using (XmlWriter writer = XmlWriter.Create(stream)) {
                // Uses the runtime type of obj. The XmlWriter writes bytes into the memory stream,
                // which are then decoded back into a string as UTF-8.
                XmlSerializer s = new XmlSerializer(obj.GetType());
                s.Serialize(writer, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>Deserialize the specified object.</summary>
        /// <param name="serialized">Serialized object.</param>
        /// <typeparam name="T">The type of object to deserialize.</typeparam>
        /// <returns>The deserialized object.</returns>
        public static T XMLDeserialize<T>(string serialized) {
            XmlSerializer s = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(serialized)) {
                using (XmlTextReader xmlReader = new XmlTextReader(reader) { XmlResolver = null }) {
                    return (T)s.Deserialize(xmlReader);
                }
            }
        }

        #region ExtendedXmlSerializer
        private static readonly ConcurrentDictionary<string, IExtendedXmlSerializer> _extendedXmlSerializerCache =
            new ConcurrentDictionary<string, IExtendedXmlSerializer>();

        /// <summary>Serialize the specified object.</summary>
        /// <param name="obj">Оbject to serialize.</param>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <returns>The serialized object.</returns>
        public static string ExtendedXMLSerialize<T>(this T obj, IConfigurationContainer config = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "") {
            IExtendedXmlSerializer serializer = GetSerializer<T>(config, caller, file);

            return serializer.Serialize(obj);
        }

        /// <summary>Deserialize the specified object.</summary>
        /// <param name="serialized">Serialized object.</param>
        /// <typeparam name="T">The type of object to deserialize.</typeparam>
        /// <returns>The deserialized object.</returns>
        public static T ExtendedXMLDeserialize<T>(this string serialized, IConfigurationContainer config = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "") {
            IExtendedXmlSerializer serializer = GetSerializer<T>(config, caller, file);

            return serializer.Deserialize<T>(serialized);
        }

        private static IExtendedXmlSerializer GetSerializer<T>(IConfigurationContainer config, string caller, string file) {
            // The key ties the cached serializer to T and the calling site. Example: Settings
            // serialized from a method Load in Store.cs gives App.Settings_Store_Load. Once a key
            // is cached, later calls with that key ignore their config argument.
            string key = typeof(T).FullName + "_" + Path.GetFileNameWithoutExtension(file) + "_" + caller;
            if (_extendedXmlSerializerCache.ContainsKey(key)) {
                return _extendedXmlSerializerCache[key];
            }

            // Without a container, a fresh default configuration is used; a passed container is
            // changed in place by the additions below.
            if (config == null) {
                config = new ConfigurationContainer();
            }

            // DataProtection becomes the encryption algorithm the library uses for members
            // configured as encrypted, and Version values go through VersionConverter.
            config
                .UseEncryptionAlgorithm(new DataProtection())
                .UseOptimizedNamespaces()
                .Type<Version>().Register().Converter().Using(VersionConverter.Default);

            var serializer = config.Create();
            // If another thread stored a serializer for the same key in the meantime, TryAdd keeps
            // that one, while this call still returns its own.
            _extendedXmlSerializerCache.TryAdd(key, serializer);

            return serializer;
        }
        #endregion

        #region DataTable
        public static string SerializeDataTable(DataTable table) {
            using (var stringWriter = new StringWriter()) {
                // WriteSchema embeds the column definitions, so DeserializeDataTable can rebuild
                // the columns into an empty DataTable.
                table.WriteXml(stringWriter, XmlWriteMode.WriteSchema);
                return stringWriter.ToString();
            }
        }

        public static DataTable DeserializeDataTable(string xmlData) {
            var dataTable = new DataTable();
            using (var stringReader = new StringReader(xmlData)) {
                // ReadXml takes the column layout from the schema that SerializeDataTable
                // embedded.
                dataTable.ReadXml(stringReader);
            }
            return dataTable;
        }
        #endregion
    }
}
