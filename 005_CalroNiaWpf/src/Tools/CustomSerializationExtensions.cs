/*
 * Replaces the member-filtering extension in ExtendedXmlSerializer's default extension list with
 * one that matches listed members by name and by declaring type, including related declaring
 * types. Enumeration yields each default extension unchanged except IAllowedMembersExtension
 * instances, which are wrapped in AllowedMembersExtension. When the serializer's services are
 * built, the wrapper reads the wrapped extension's Whitelist and Blacklist. It turns them into an
 * allow or deny policy using MemberComparer and registers that policy for properties and fields.
 */
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.ContentModel.Members;
using ExtendedXmlSerializer.Core;
using ExtendedXmlSerializer.Core.Specifications;
using ExtendedXmlSerializer.ExtensionModel;
using ExtendedXmlSerializer.ExtensionModel.Content.Members;
using ExtendedXmlSerializer.ReflectionModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalroNia.Wpf.Tools {
    public sealed class CustomSerializationExtensions : IEnumerable<ISerializerExtension> {
        public static CustomSerializationExtensions Default { get; } = new CustomSerializationExtensions();

        private readonly IEnumerable<ISerializerExtension> _previous;

        private CustomSerializationExtensions() : this(DefaultExtensions.Default) {
        }

        public CustomSerializationExtensions(IEnumerable<ISerializerExtension> previous) {
            _previous = previous;
        }

        /// <summary>
        /// Other extensions keep their order, and each enumeration creates a new wrapper.
        /// </summary>
        public IEnumerator<ISerializerExtension> GetEnumerator()
            => _previous.Select(extension => extension is IAllowedMembersExtension previous
                ? new AllowedMembersExtension(previous)
                : extension).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    sealed class AllowedMembersExtension : IAllowedMembersExtension
    {
        readonly private IAllowedMembersExtension _previous;
        readonly private IMetadataSpecification _specification;

        public AllowedMembersExtension(IAllowedMembersExtension previous) : this(previous, DefaultMetadataSpecification.Default) { }

        public AllowedMembersExtension(IAllowedMembersExtension previous, IMetadataSpecification specification)
        {
            _previous = previous;
            _specification = specification;
        }
        public IServiceRepository Get(IServiceRepository parameter)
        {
            // Two members are equal when their names match and their declaring types are identical
            // or assignable. So a member listed on a base class can also match the same-named
            // member declared in a derived class.
            var comparer = new MemberComparer(new CompositeTypeComparer(TypeIdentityComparer.Default, AssignableFromTypeComparer.Default));
            ISpecification<MemberInfo> policy;
            // A non-empty Whitelist wins: only its members pass and the Blacklist is ignored;
            // otherwise everything not in the Blacklist passes. Both lists are copied here, so
            // later additions do not affect this serializer.
            if (!Whitelist.Any())
            {
                var block = new ProhibitedPolicy( comparer, Blacklist.ToArray());
                var assignable = block;
                policy = assignable;
            }
            else
            {
                var allow = new AllowedPolicy(comparer, Whitelist.ToArray());
                var assignable = allow;
                policy = assignable;
            }

            // A member must also pass the metadata specification, and the same rule is registered
            // for both properties and fields.
            var result = parameter.RegisterInstance<ISpecification<PropertyInfo>>(policy.And<PropertyInfo>(_specification))
                .RegisterInstance<ISpecification<FieldInfo>>(policy.And<FieldInfo>(_specification));

            return result;
        }

        public void Execute(IServices parameter) { }

        /// <summary>
        /// Forwarded to the wrapped extension, so entries added through either object land in the
        /// lists that Get reads.
        /// </summary>
        public ICollection<MemberInfo> Blacklist => _previous.Blacklist;
        public ICollection<MemberInfo> Whitelist => _previous.Whitelist;
    }

    sealed class AssignableFromTypeComparer : ITypeComparer
    {
        AssignableFromTypeComparer() {}

        public bool Equals(TypeInfo x, TypeInfo y) => x.IsAssignableFrom(y);

        /// <summary>
        /// A constant hash sends every type to one bucket so that Equals decides. Related but
        /// different types must compare equal, which a per-type hash would miss.
        /// </summary>
        public int GetHashCode(TypeInfo obj) => 0;

        public static AssignableFromTypeComparer Default { get; } = new AssignableFromTypeComparer();
    }
    sealed class AllowedPolicy : ContainsSpecification<MemberInfo>
    {
        public AllowedPolicy(IEqualityComparer<MemberInfo> comparer, params MemberInfo[] avoid)
            : base(new HashSet<MemberInfo>(avoid, comparer)) { }
    }

    sealed class ProhibitedPolicy : DecoratedSpecification<MemberInfo>
    {
        public ProhibitedPolicy(IEqualityComparer<MemberInfo> comparer, params MemberInfo[] avoid)
            : this(new HashSet<MemberInfo>(avoid, comparer)) { }

        /// <summary>
        /// Satisfied exactly when the avoid set, under the supplied comparer, does not contain the
        /// member.
        /// </summary>
        ProhibitedPolicy(ICollection<MemberInfo> avoid) : base(new ContainsSpecification<MemberInfo>(avoid).Inverse()) { }
    }

    class ContainsSpecification<T> : DelegatedSpecification<T>
    {
        public ContainsSpecification(ICollection<T> source) : base(source.Contains) { }

        public sealed override bool IsSatisfiedBy(T parameter) => base.IsSatisfiedBy(parameter);
    }

    sealed class MemberComparer : IEqualityComparer<MemberInfo>
    {
        readonly private ITypeComparer _type;

        public MemberComparer(ITypeComparer type)
        {
            _type = type;
        }

        public bool Equals(MemberInfo x, MemberInfo y)
            => x.Name.Equals(y.Name) && _type.Equals(x.DeclaringType.GetTypeInfo(), y.DeclaringType.GetTypeInfo());

        public int GetHashCode(MemberInfo obj) => 0;
    }
}
