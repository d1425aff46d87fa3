// Stand-in for the ExtendedXmlSerializer package (not served here): the serializer itself. Objects
// become an element per member, collections an <Item> element per entry, scalars text; an element
// whose runtime type differs from its declared type names it in a "type" attribute. With
// references enabled, objects carry an "id" and later occurrences a "ref" to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using ExtendedXmlSerializer.Configuration;
using ExtendedXmlSerializer.Core.Specifications;

namespace ExtendedXmlSerializer
{
    sealed class XmlContent : IExtendedXmlSerializer
    {
        const string Item = "Item", Key = "Key", Value = "Value";
        /// <summary>
        /// These markers use bare attribute names with no namespace, and the type attribute holds a
        /// full name plus assembly name (see TypeName). ExtendedXmlSerializer itself writes them as
        /// exs:type, exs:identity and exs:reference in its own XML namespace. Documents written by
        /// the package therefore do not match what this stub writes and expects.
        /// </summary>
        static readonly XName TypeAttribute = "type", IdAttribute = "id", RefAttribute = "ref", NilAttribute = "nil";

        readonly ConfigurationContainer _config;
        readonly ISpecification<PropertyInfo> _properties;
        readonly ISpecification<FieldInfo> _fields;
        readonly Dictionary<Type, MemberInfo[]> _members = new Dictionary<Type, MemberInfo[]>();

        public XmlContent(ConfigurationContainer config, ISpecification<PropertyInfo> properties, ISpecification<FieldInfo> fields)
        {
            _config = config;
            _properties = properties;
            _fields = fields;
        }

        public void Serialize(XmlWriter writer, object instance)
        {
            // The root element gets the type's short name and no XML namespace. The package
            // instead declares a clr-namespace naming the type's namespace and assembly on the
            // root.
            var root = new Writing(this).Write(XmlConvert.EncodeLocalName(instance.GetType().Name), instance, typeof(object), null);
            root.WriteTo(writer);
        }

        public object Deserialize(XmlReader reader) => new Reading(this).Read(XElement.Load(reader), typeof(object), null, null);

        internal static bool IsFillableCollection(Type type)
            => !type.IsArray && type != typeof(string) && (typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)
                                                          || CollectionInterface(type) != null);

        static Type CollectionInterface(Type type)
            => Generic(type, typeof(ICollection<>));

        static Type Generic(Type type, Type definition)
            => type.IsGenericType && type.GetGenericTypeDefinition() == definition
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);

        static Type ItemType(Type type)
            => type.IsArray ? type.GetElementType() : Generic(type, typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);

        static Type MemberType(MemberInfo member) => member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;

        MemberInfo[] Members(Type type)
        {
            lock (_members)
            {
                if (!_members.TryGetValue(type, out var result))
                {
                    const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                    result = type.GetProperties(flags).Where(_properties.IsSatisfiedBy).Cast<MemberInfo>()
                                 .Concat(type.GetFields(flags).Where(_fields.IsSatisfiedBy))
                                 .GroupBy(m => m.Name).Select(g => g.First()).ToArray();
                    _members[type] = result;
                }
                return result;
            }
        }

        bool Encrypted(MemberInfo member)
            => member != null && _config.Encryption != null
               && _config.Encrypted.Any(m => m.Name == member.Name && m.DeclaringType.IsAssignableFrom(member.DeclaringType));

        bool IsScalar(Type type)
            => _config.Converters.ContainsKey(type) || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
               || type == typeof(byte[]) || type == typeof(Uri) || type.IsValueType && Converter(type) != null;

        static TypeConverter Converter(Type type)
        {
            var converter = TypeDescriptor.GetConverter(type);
            return converter.GetType() != typeof(TypeConverter) && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string))
                ? converter
                : null;
        }

        string Format(object value, MemberInfo member)
        {
            var type = value.GetType();
            string text;
            if (_config.Converters.TryGetValue(type, out var converter)) text = converter.Key(value);
            else if (value is byte[] bytes) text = Convert.ToBase64String(bytes);
            else if (value is DateTime date) text = XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind);
            else if (value is double || value is float) text = ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            else if (value is IConvertible || type.IsEnum || value is Uri) text = Convert.ToString(value, CultureInfo.InvariantCulture);
            else text = Converter(type).ConvertToInvariantString(value);
            return Encrypted(member) ? _config.Encryption.Format(text) : text;
        }

        object Parse(string text, Type type, MemberInfo member)
        {
            if (Encrypted(member)) text = _config.Encryption.Parse(text);
            if (_config.Converters.TryGetValue(type, out var converter)) return converter.Value(text);
            if (type == typeof(string)) return text;
            if (type == typeof(byte[])) return Convert.FromBase64String(text);
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return Converter(type).ConvertFromInvariantString(text);
        }

        static string TypeName(Type type) => type.FullName + ", " + type.Assembly.GetName().Name;

        static Type ResolveType(string name)
        {
            var result = Type.GetType(name);
            if (result != null) return result;
            var fullName = name.Substring(0, name.LastIndexOf(','));
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                   ?? throw new InvalidOperationException($"Type '{name}' could not be found.");
        }

        sealed class Writing
        {
            readonly XmlContent _owner;
            readonly Dictionary<object, string> _ids = new Dictionary<object, string>(new IdentityComparer());
            readonly HashSet<object> _path = new HashSet<object>(new IdentityComparer());

            public Writing(XmlContent owner) => _owner = owner;

            public XElement Write(string name, object value, Type declared, MemberInfo member)
            {
                var element = new XElement(name);
                if (value == null)
                {
                    element.SetAttributeValue(NilAttribute, "true");
                    return element;
                }

                var type = value.GetType();
                if (type != declared && type != Nullable.GetUnderlyingType(declared))
                    element.SetAttributeValue(TypeAttribute, TypeName(type));

                if (_owner.IsScalar(type))
                {
                    element.Value = _owner.Format(value, member);
                    return element;
                }

                if (!type.IsValueType)
                {
                    if (_owner._config.References)
                    {
                        if (_ids.TryGetValue(value, out var id))
                            return new XElement(name, new XAttribute(RefAttribute, id));
                        id = (_ids.Count + 1).ToString(CultureInfo.InvariantCulture);
                        _ids.Add(value, id);
                        element.SetAttributeValue(IdAttribute, id);
                    }
                    else if (!_path.Add(value))
                        throw new InvalidOperationException($"An instance of '{type}' refers back to itself; enable references to serialize it.");
                }

                if (value is IDictionary dictionary)
                {
                    var arguments = Generic(type, typeof(IDictionary<,>))?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
                    foreach (DictionaryEntry entry in dictionary)
                        element.Add(new XElement(Item, Write(Key, entry.Key, arguments[0], null), Write(Value, entry.Value, arguments[1], null)));
                }
                else if (value is IEnumerable enumerable)
                {
                    var itemType = ItemType(type);
                    foreach (var item in enumerable)
                        element.Add(Write(Item, item, itemType, null));
                }
                else
                {
                    foreach (var m in _owner.Members(type))
                    {
                        var v = m is PropertyInfo p ? p.GetValue(value) : ((FieldInfo)m).GetValue(value);
                        if (v != null)
                            element.Add(Write(m.Name, v, MemberType(m), m));
                    }
                }

                _path.Remove(value);
                return element;
            }
        }

        sealed class Reading
        {
            readonly XmlContent _owner;
            readonly Dictionary<string, object> _ids = new Dictionary<string, object>();

            public Reading(XmlContent owner) => _owner = owner;

            /// <summary>A fillable collection already held by the owner (existing) is filled in place.</summary>
            public object Read(XElement element, Type declared, MemberInfo member, object existing)
            {
                if ((string)element.Attribute(NilAttribute) == "true") return null;
                var reference = (string)element.Attribute(RefAttribute);
                if (reference != null) return _ids[reference];

                var typeName = (string)element.Attribute(TypeAttribute);
                var type = typeName != null ? ResolveType(typeName) : Nullable.GetUnderlyingType(declared) ?? declared;
                if (_owner.IsScalar(type)) return _owner.Parse(element.Value, type, member);

                if (type.IsArray)
                {
                    var itemType = type.GetElementType();
                    var items = element.Elements(Item).Select(e => Read(e, itemType, null, null)).ToArray();
                    var array = Array.CreateInstance(itemType, items.Length);
                    Array.Copy(items, array, items.Length);
                    return array;
                }

                var instance = existing != null && type.IsInstanceOfType(existing) ? existing : Create(type);
                var id = (string)element.Attribute(IdAttribute);
                if (id != null) _ids[id] = instance;

                if (instance is IDictionary dictionary)
                {
                    var arguments = Generic(type, typeof(IDictionary<,>))?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
                    foreach (var item in element.Elements(Item))
                        dictionary[Read(item.Element(Key), arguments[0], null, null)] = Read(item.Element(Value), arguments[1], null, null);
                }
                else if (instance is IList list)
                {
                    var itemType = ItemType(type);
                    foreach (var item in element.Elements(Item))
                        list.Add(Read(item, itemType, null, null));
                }
                else if (CollectionInterface(type) is Type collection)
                {
                    var itemType = collection.GetGenericArguments()[0];
                    var add = collection.GetMethod("Add");
                    foreach (var item in element.Elements(Item))
                        add.Invoke(instance, new[] { Read(item, itemType, null, null) });
                }
                else
                {
                    var members = _owner.Members(type);
                    foreach (var child in element.Elements())
                    {
                        var m = members.FirstOrDefault(x => x.Name == child.Name.LocalName);
                        if (m is PropertyInfo p)
                        {
                            var current = p.GetSetMethod() == null ? p.GetValue(instance) : null;
                            var value = Read(child, p.PropertyType, p, current);
                            if (p.GetSetMethod() != null) p.SetValue(instance, value);
                        }
                        else if (m is FieldInfo f)
                            f.SetValue(instance, Read(child, f.FieldType, f, null));
                    }
                }
                return instance;
            }

            object Create(Type type)
            {
                if (type.IsInterface || type.IsAbstract)
                {
                    if (Generic(type, typeof(IDictionary<,>)) is Type dictionary)
                        return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(dictionary.GetGenericArguments()));
                    if (Generic(type, typeof(IEnumerable<>)) is Type enumerable)
                        return Activator.CreateInstance(typeof(List<>).MakeGenericType(enumerable.GetGenericArguments()));
                }
                return Activator.CreateInstance(type, _owner._config.AllConstructors);
            }
        }

        sealed class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
