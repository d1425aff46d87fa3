/*
 * Reflection helpers built around a static per-type cache of public properties, which
 * GetPropertyInfo and HasProperty search by exact, case-sensitive name and which ObjectExtensions
 * uses for its name-based access. Each type's list is read once and reused for the life of the
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalroNia.Wpf.Extensions
{
	public static class TypeExtensions
	{
		private static readonly ConcurrentDictionary<Type, List<PropertyInfo>> _propertyInfoCache = new ConcurrentDictionary<Type, List<PropertyInfo>>();

		public static object GetDefaultValue(this Type type)
		{
			// Activator gives the zeroed default for value types, such as 0 for int.
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			return null;
		}

		public static T GetNew<T>(this Type type) where T : class
		{
			// Needs a public parameterless constructor; the as cast returns null when the instance
			// is not a T.
			return Activator.CreateInstance(type) as T;
		}

		/// <summary>
		/// Gets PropertyInfo from a type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static List<PropertyInfo> GetPropertiesInfo(this Type type)
		{
			if (!_propertyInfoCache.Keys.Contains(type))
			{
				// GetProperties with no flags returns public instance and static properties.
				_propertyInfoCache.TryAdd(type, type.GetProperties().ToList());
			}
			return _propertyInfoCache[type];
		}


		/// <summary>
		/// Returns a PropertyInfo from a type by a property name.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public static PropertyInfo GetPropertyInfo(this Type type, string propertyName)
		{
			// When several properties share a name, the first in the cached list wins.
			return type.GetPropertiesInfo().FirstOrDefault(x => x.Name == propertyName);
		}


		public static bool HasProperty(this Type type, string propertyName)
		{
			return type.GetPropertiesInfo().Exists(x => x.Name == propertyName);
		}
	}
}
