// Stand-in for the ExtendedXmlSerializer package (not served here): the configuration container
// the code sets up (constructors, references, encryption, converters, ignored members) and the
// serializer entry points.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using ExtendedXmlSerializer.ContentModel.Conversion;
using ExtendedXmlSerializer.ContentModel.Members;
using ExtendedXmlSerializer.Core;
using ExtendedXmlSerializer.Core.Specifications;
using ExtendedXmlSerializer.ExtensionModel;
using ExtendedXmlSerializer.ExtensionModel.Content.Members;
using ExtendedXmlSerializer.ExtensionModel.Encryption;

namespace ExtendedXmlSerializer
{
    public interface IExtendedXmlSerializer
    {
        void Serialize(XmlWriter writer, object instance);

        object Deserialize(XmlReader reader);
    }

    public static class ExtensionMethodsForSerialization
    {
        public static string Serialize(this IExtendedXmlSerializer @this, object instance)
        {
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    @this.Serialize(writer, instance);
                }
                return text.ToString();
            }
        }

        public static T Deserialize<T>(this IExtendedXmlSerializer @this, string data)
        {
            using (var reader = XmlReader.Create(new StringReader(data), new XmlReaderSettings { XmlResolver = null }))
            {
                return (T)@this.Deserialize(reader);
            }
        }
    }
}

namespace ExtendedXmlSerializer.Configuration
{
    public interface IConfigurationContainer
    {
        /// <summary>Lets the serializer create instances through non-public constructors.</summary>
        IConfigurationContainer EnableAllConstructors();

        /// <summary>Writes an object met again as a reference to its first occurrence.</summary>
        IConfigurationContainer EnableReferences();

        IConfigurationContainer UseEncryptionAlgorithm(IEncryption encryption);

        /// <summary>Types are named once per element here, so there is nothing to optimize.</summary>
        IConfigurationContainer UseOptimizedNamespaces();

        ITypeConfiguration<T> Type<T>();

        IExtendedXmlSerializer Create();
    }

    public interface ITypeConfiguration<T> : IConfigurationContainer
    {
        IMemberConfiguration<T, TMember> Member<TMember>(Expression<Func<T, TMember>> member);

        ITypeRegistration<T> Register();
    }

    public interface IMemberConfiguration<T, TMember> : ITypeConfiguration<T>
    {
        /// <summary>Leaves the member out of the XML (adds it to the blacklist).</summary>
        IMemberConfiguration<T, TMember> Ignore();

        /// <summary>Passes the member's text through the configured encryption algorithm.</summary>
        IMemberConfiguration<T, TMember> Encrypt();
    }

    public interface ITypeRegistration<T>
    {
        IConverterRegistration<T> Converter();
    }

    public interface IConverterRegistration<T>
    {
        ITypeConfiguration<T> Using(IConverter<T> converter);
    }

    public class ConfigurationContainer : IConfigurationContainer
    {
        internal readonly List<ISerializerExtension> Extensions;
        internal bool AllConstructors, References;
        internal IEncryption Encryption;
        internal readonly Dictionary<Type, KeyValuePair<Func<object, string>, Func<string, object>>> Converters
            = new Dictionary<Type, KeyValuePair<Func<object, string>, Func<string, object>>>();
        internal readonly List<MemberInfo> Encrypted = new List<MemberInfo>();

        /// <summary>
        /// In this stub the default extensions are only the allowed-members extension, unlike
        /// ExtendedXmlSerializer, whose default set holds many more extensions.
        /// </summary>
        public ConfigurationContainer() : this(DefaultExtensions.Default.ToArray()) { }

        public ConfigurationContainer(params ISerializerExtension[] extensions)
        {
            Extensions = extensions.ToList();
        }

        public IConfigurationContainer EnableAllConstructors()
        {
            AllConstructors = true;
            return this;
        }

        public IConfigurationContainer EnableReferences()
        {
            References = true;
            return this;
        }

        public IConfigurationContainer UseEncryptionAlgorithm(IEncryption encryption)
        {
            Encryption = encryption;
            return this;
        }

        /// <summary>
        /// In this stub the call changes nothing and returns the same container, unlike
        /// ExtendedXmlSerializer, which adds an extension that declares the XML namespaces once on
        /// the root element.
        /// </summary>
        public IConfigurationContainer UseOptimizedNamespaces() => this;

        public ITypeConfiguration<T> Type<T>() => new TypeConfiguration<T>(this);

        /// <summary>
        /// Each extension adds its services in turn; the member policies registered for properties
        /// and fields decide what is written, the metadata specification alone where none is.
        /// </summary>
        public IExtendedXmlSerializer Create()
        {
            IServiceRepository repository = new ServiceRepository();
            foreach (var extension in Extensions)
                repository = extension.Get(repository);
            var services = (IServices)repository;
            foreach (var extension in Extensions)
                extension.Execute(services);
            return new XmlContent(this,
                services.Get<ISpecification<PropertyInfo>>() ?? DefaultMetadataSpecification.Default,
                services.Get<ISpecification<FieldInfo>>() ?? DefaultMetadataSpecification.Default);
        }
    }

    class TypeConfiguration<T> : ITypeConfiguration<T>, ITypeRegistration<T>, IConverterRegistration<T>
    {
        protected readonly ConfigurationContainer Root;

        public TypeConfiguration(ConfigurationContainer root) => Root = root;

        public IConfigurationContainer EnableAllConstructors() => Root.EnableAllConstructors();
        public IConfigurationContainer EnableReferences() => Root.EnableReferences();
        public IConfigurationContainer UseEncryptionAlgorithm(IEncryption encryption) => Root.UseEncryptionAlgorithm(encryption);
        public IConfigurationContainer UseOptimizedNamespaces() => Root.UseOptimizedNamespaces();
        public ITypeConfiguration<TOther> Type<TOther>() => Root.Type<TOther>();
        public IExtendedXmlSerializer Create() => Root.Create();

        public IMemberConfiguration<T, TMember> Member<TMember>(Expression<Func<T, TMember>> member)
        {
            var body = member.Body is UnaryExpression unary ? unary.Operand : member.Body;
            return new MemberConfiguration<T, TMember>(Root, ((MemberExpression)body).Member);
        }

        public ITypeRegistration<T> Register() => this;

        public IConverterRegistration<T> Converter() => this;

        public ITypeConfiguration<T> Using(IConverter<T> converter)
        {
            Root.Converters[typeof(T)] = new KeyValuePair<Func<object, string>, Func<string, object>>(
                x => converter.Format((T)x), x => converter.Parse(x));
            return this;
        }
    }

    sealed class MemberConfiguration<T, TMember> : TypeConfiguration<T>, IMemberConfiguration<T, TMember>
    {
        readonly MemberInfo _member;

        public MemberConfiguration(ConfigurationContainer root, MemberInfo member) : base(root) => _member = member;

        public IMemberConfiguration<T, TMember> Ignore()
        {
            // When the container holds no allowed-members extension, this stub drops the ignore
            // without any effect, unlike ExtendedXmlSerializer, which adds that extension to the
            // container before blacklisting the member.
            Root.Extensions.OfType<IAllowedMembersExtension>().FirstOrDefault()?.Blacklist.Add(_member);
            return this;
        }

        public IMemberConfiguration<T, TMember> Encrypt()
        {
            Root.Encrypted.Add(_member);
            return this;
        }
    }
}
