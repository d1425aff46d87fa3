// Stand-in for the ExtendedXmlSerializer package (not served here): the extension model that the
// code plugs into (service registry, default extensions, allowed-member lists), the converter and
// encryption contracts and the Version converter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExtendedXmlSerializer.ContentModel.Conversion;
using ExtendedXmlSerializer.ContentModel.Members;
using ExtendedXmlSerializer.Core;
using ExtendedXmlSerializer.Core.Specifications;
using ExtendedXmlSerializer.ExtensionModel.Content.Members;
using ExtendedXmlSerializer.ReflectionModel;

namespace ExtendedXmlSerializer.Core
{
    public interface IServiceRepository
    {
        IServiceRepository RegisterInstance<T>(T instance);
    }

    public interface IServices
    {
        T Get<T>();
    }

    /// <summary>Holds one instance per registered service type; the last registration wins.</summary>
    sealed class ServiceRepository : IServiceRepository, IServices
    {
        readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public IServiceRepository RegisterInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
            return this;
        }

        public T Get<T>() => _instances.TryGetValue(typeof(T), out var result) ? (T)result : default;
    }
}

namespace ExtendedXmlSerializer.ExtensionModel
{
    public interface ISerializerExtension
    {
        IServiceRepository Get(IServiceRepository parameter);

        void Execute(IServices parameter);
    }

    /// <summary>The extensions a new container starts with; each enumeration makes new instances.</summary>
    public sealed class DefaultExtensions : IEnumerable<ISerializerExtension>
    {
        public static DefaultExtensions Default { get; } = new DefaultExtensions();

        DefaultExtensions() { }

        public IEnumerator<ISerializerExtension> GetEnumerator()
        {
            yield return new AllowedMembersExtension();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace ExtendedXmlSerializer.ExtensionModel.Content.Members
{
    public interface IAllowedMembersExtension : ISerializerExtension
    {
        ICollection<MemberInfo> Blacklist { get; }

        ICollection<MemberInfo> Whitelist { get; }
    }

    /// <summary>
    /// Registers the member policy: with a whitelist only its members pass, otherwise every member
    /// not blacklisted; members match by name and declaring type. The metadata specification
    /// applies in both cases.
    /// </summary>
    sealed class AllowedMembersExtension : IAllowedMembersExtension
    {
        public ICollection<MemberInfo> Blacklist { get; } = new HashSet<MemberInfo>();

        public ICollection<MemberInfo> Whitelist { get; } = new HashSet<MemberInfo>();

        public IServiceRepository Get(IServiceRepository parameter)
        {
            var comparer = new Comparer();
            ISpecification<MemberInfo> policy = Whitelist.Any()
                ? new DelegatedSpecification<MemberInfo>(new HashSet<MemberInfo>(Whitelist, comparer).Contains)
                : new DelegatedSpecification<MemberInfo>(new HashSet<MemberInfo>(Blacklist, comparer).Contains).Inverse();
            var metadata = DefaultMetadataSpecification.Default;
            return parameter.RegisterInstance<ISpecification<PropertyInfo>>(policy.And<PropertyInfo>(metadata))
                            .RegisterInstance<ISpecification<FieldInfo>>(policy.And<FieldInfo>(metadata));
        }

        public void Execute(IServices parameter) { }

        sealed class Comparer : IEqualityComparer<MemberInfo>
        {
            public bool Equals(MemberInfo x, MemberInfo y)
                => x.Name == y.Name && TypeIdentityComparer.Default.Equals(x.DeclaringType.GetTypeInfo(), y.DeclaringType.GetTypeInfo());

            public int GetHashCode(MemberInfo obj) => obj.Name.GetHashCode();
        }
    }
}

namespace ExtendedXmlSerializer.ContentModel.Conversion
{
    public interface IConvert<T>
    {
        string Format(T instance);

        T Parse(string data);
    }

    public interface IConverter<T> : IConvert<T> { }

    public class Converter<T> : IConverter<T>
    {
        readonly Func<string, T> _parse;
        readonly Func<T, string> _format;

        public Converter(Func<string, T> parse, Func<T, string> format)
        {
            _parse = parse;
            _format = format;
        }

        public string Format(T instance) => _format(instance);

        public T Parse(string data) => _parse(data);
    }
}

namespace ExtendedXmlSerializer.ExtensionModel.Content
{
    public sealed class VersionConverter : Converter<Version>
    {
        public static VersionConverter Default { get; } = new VersionConverter();

        VersionConverter() : base(Version.Parse, v => v.ToString()) { }
    }
}

namespace ExtendedXmlSerializer.ExtensionModel.Encryption
{
    /// <summary>Turns the text of members configured as encrypted into cipher text and back.</summary>
    public interface IEncryption : IConvert<string> { }
}
