/*
 * Reads and writes properties by name through the cached property lists of TypeExtensions, and
 * copies member values from one object onto another with AutoMapper. MapTo builds one mapper per
 * source and destination type pair on first use, applies any extra setup registered in
 * AutomapperMappingConfigs for that pair, and keeps the mapper in a static cache shared by all
 * callers. Because the mapper is cached, a config must be registered before the first MapTo call
 * for its pair, or it is never applied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;

namespace CalroNia.Wpf.Extensions
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// Keyed by the (source, destination) type pair; Tuple compares its items, so all calls
		/// with the same pair share one mapper.
		/// </summary>
		private static readonly ConcurrentDictionary<Tuple<Type, Type>, IMapper> _mappers = new ConcurrentDictionary<Tuple<Type, Type>, IMapper>();
		/// <summary>
		/// Optional extra AutoMapper setup per type pair, run once when that pair's mapper is
		/// built.
		/// </summary>
		public static Dictionary<Tuple<Type, Type>, Action<IMappingExpression>> AutomapperMappingConfigs { get; } = new Dictionary<Tuple<Type, Type>, Action<IMappingExpression>>();


		/// <summary>
		/// Get an object’s property value by a property name.
		/// </summary>
		/// <param name="obj">The owner object.</param>
		/// <param name="propertyName">The property name.</param>
		/// <returns>The property value.</returns>
		public static object GetPropertyValue(this object obj, string propertyName)
		{
			// Lookup is by exact, case-sensitive name among the public properties; an unknown name
			// gives a null PropertyInfo and so a null result.
			var propertyInfo = obj.GetType().GetPropertyInfo(propertyName);
			return propertyInfo?.GetValue(obj);
		}


		/// <summary>
		/// Sets an object’s property value by a property name.
		/// </summary>
		/// <param name="obj">The owner object.</param>
		/// <param name="propertyName">The property name.</param>
		/// <param name="value">The new property value to set.</param>
		public static void SetPropertyValue(this object obj, string propertyName, object value)
		{
			var propertyInfo = obj.GetType().GetPropertyInfo(propertyName);
			// An unknown name yields a null PropertyInfo, which the overload below ignores, so the
			// call does nothing.
			obj.SetPropertyValue(propertyInfo, value);
		}


		/// <summary>
		/// Sets an object’s property value by a property info.
		/// </summary>
		/// <param name="obj">The owner object.</param>
		/// <param name="propertyInfo">The property info.</param>
		/// <param name="value">The new property value to set.</param>
		public static void SetPropertyValue(this object obj, PropertyInfo propertyInfo, object value)
		{
			if (propertyInfo != null)
				propertyInfo.SetValue(obj, value);
		}


		/// <summary>
		/// Appends all the properties of <paramref name="src"/> to <paramref name="dst"/> whenever they are different, then returns <paramref name="dst"/>.
		/// </summary>
		/// <typeparam name="TSrc">The type of <paramref name="src"/>.</typeparam>
		/// <typeparam name="TDst">The type of <paramref name="dst"/>.</typeparam>
		/// <param name="src">The object to merge from.</param>
		/// <param name="dst">The destination of the merge operation.</param>
		/// <returns>Destination object with source properties.</returns>
		public static TDst MapTo<TSrc, TDst>(this TSrc src, TDst dst)
		{
			// The static types TSrc and TDst, not the runtime types, pick the cached mapper.
			return (TDst)MapTo(src, typeof(TSrc), dst, typeof(TDst));
		}


		/// <summary>
		/// Appends all the properties of <paramref name="src"/> to <paramref name="dst"/> whenever they are different, then returns <paramref name="dst"/>.
		/// </summary>
		/// <param name="src">The object to merge from.</param>
		/// <param name="srcType">The source type of the mapping.</param>
		/// <param name="dst">The destination of the merge operation.</param>
		/// <param name="dstType">The destination type of the mapping.</param>
		/// <returns>Destination object with source properties.</returns>
		public static object MapTo(this object src, Type srcType, object dst, Type dstType)
		{
			var types = new Tuple<Type, Type>(srcType, dstType);

			IMapper mapper = null;
			if (_mappers.Keys.Contains(types))
			{
				mapper = _mappers[types];
			}
			else
			{
				mapper = (
					new MapperConfiguration(cfg =>
					{
						cfg.AllowNullCollections = true;
						var map = cfg.CreateMap(types.Item1, types.Item2);
						map.ForAllMembers(source =>
							{
								// A member is written only when the values differ: a null source
								// overwrites a non-null destination, otherwise Equals decides.
								// E.g. source Name "A" onto destination Name "A" leaves the
								// destination untouched.
								source.Condition((s, d, srcVal, dstVal) => srcVal == null ? dstVal != null : !srcVal.Equals(dstVal));
							});
						if (AutomapperMappingConfigs.Keys.Contains(types))
						{
							AutomapperMappingConfigs[types](map);
						}
					})).CreateMapper();
				// If another thread added a mapper for the pair first, TryAdd keeps that one, and
				// the mapper built here is still used for this call.
				_mappers.TryAdd(types, mapper);
			}

			return mapper.Map(src, dst);
		}


		public static bool IsGenericList(this object o)
		{
			// True only for List<T> itself; arrays, other collections and subclasses of List<T>
			// give false.
			var type = o.GetType();
			return
				type.IsGenericType &&
				type.GetGenericTypeDefinition() == typeof (List<>);
		}
	}
}
