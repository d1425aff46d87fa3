// Stand-in for the ExtendedXmlSerializer package (not served here): the specification and
// type-comparer pieces that the code builds its member policies from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExtendedXmlSerializer.Core.Specifications;

namespace ExtendedXmlSerializer.Core.Specifications
{
    public interface ISpecification<in T>
    {
        bool IsSatisfiedBy(T parameter);
    }

    public class DelegatedSpecification<T> : ISpecification<T>
    {
        readonly Func<T, bool> _delegate;

        public DelegatedSpecification(Func<T, bool> @delegate) => _delegate = @delegate;

        public virtual bool IsSatisfiedBy(T parameter) => _delegate(parameter);
    }

    public class DecoratedSpecification<T> : ISpecification<T>
    {
        readonly ISpecification<T> _specification;

        public DecoratedSpecification(ISpecification<T> specification) => _specification = specification;

        public virtual bool IsSatisfiedBy(T parameter) => _specification.IsSatisfiedBy(parameter);
    }

    public static class ExtensionMethodsForSpecifications
    {
        public static ISpecification<T> Inverse<T>(this ISpecification<T> @this)
            => new DelegatedSpecification<T>(x => !@this.IsSatisfiedBy(x));

        public static ISpecification<T> And<T>(this ISpecification<T> @this, params ISpecification<T>[] others)
            => new DelegatedSpecification<T>(x => @this.IsSatisfiedBy(x) && others.All(o => o.IsSatisfiedBy(x)));
    }
}

namespace ExtendedXmlSerializer.ReflectionModel
{
    public interface ITypeComparer : IEqualityComparer<TypeInfo> { }

    public sealed class TypeIdentityComparer : ITypeComparer
    {
        public static TypeIdentityComparer Default { get; } = new TypeIdentityComparer();

        TypeIdentityComparer() { }

        public bool Equals(TypeInfo x, TypeInfo y) => x?.AsType() == y?.AsType();

        public int GetHashCode(TypeInfo obj) => obj.AsType().GetHashCode();
    }

    /// <summary>Two types are equal when any of the given comparers finds them equal.</summary>
    public class CompositeTypeComparer : ITypeComparer
    {
        readonly ITypeComparer[] _comparers;

        public CompositeTypeComparer(params ITypeComparer[] comparers) => _comparers = comparers;

        public bool Equals(TypeInfo x, TypeInfo y) => _comparers.Any(c => c.Equals(x, y));

        public int GetHashCode(TypeInfo obj) => 0;
    }
}

namespace ExtendedXmlSerializer.ContentModel.Members
{
    /// <summary>Decides which properties and fields of a type are written and read.</summary>
    public interface IMetadataSpecification : ISpecification<PropertyInfo>, ISpecification<FieldInfo> { }

    public sealed class DefaultMetadataSpecification : IMetadataSpecification
    {
        public static DefaultMetadataSpecification Default { get; } = new DefaultMetadataSpecification();

        DefaultMetadataSpecification() { }

        static bool Ignored(MemberInfo member) => member.IsDefined(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true);

        /// <summary>
        /// Public instance properties that can be read and set, or collections that can be read
        /// and filled in place; indexers are left out.
        /// </summary>
        public bool IsSatisfiedBy(PropertyInfo parameter)
            => parameter.GetGetMethod() != null && !parameter.GetGetMethod().IsStatic
               && parameter.GetIndexParameters().Length == 0 && !Ignored(parameter)
               && (parameter.GetSetMethod() != null || XmlContent.IsFillableCollection(parameter.PropertyType));

        public bool IsSatisfiedBy(FieldInfo parameter)
            => parameter.IsPublic && !parameter.IsStatic && !parameter.IsInitOnly && !parameter.IsLiteral && !Ignored(parameter);
    }
}
