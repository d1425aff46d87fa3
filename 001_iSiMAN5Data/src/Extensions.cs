/*
 * Pulls the ObjectQuery behind a query by reading private fields through reflection. A LinqKit
 * ExpandableQuery is unwrapped first, so the field walk starts from the query it wraps.
 */
using System.Linq;
using System.Reflection;
using System.Data.Entity.Core.Objects;

namespace iSiMAN5.Data
{
    public static class Extensions
    {
        public static ObjectQuery<T> GetObjectQueryFromQueryable<T>(this IQueryable<T> query)
        {
            //This is complicated because the internals of DbQuery are Private
            //  if EF had left both private members internal, it would have been easier to hookup. Oh well!
            if (query is LinqKit.Core.ExpandableQuery<T>)
            {
                // The wrapped query is read from the private _inner field and replaces query.
                query = (query.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.Equals("_inner")).FirstOrDefault().GetValue(query) as IQueryable<T>);
            }
            // There are two hops: _internalQuery on the query, then _objectQuery on that object.
            // If a field is missing, FindPrivateField returns null and GetValue throws
            // NullReferenceException. A value of another type makes the as cast return null.
            var internalQuery = FindPrivateField(query.GetType(), "_internalQuery")
                .GetValue(query);
            return FindPrivateField(internalQuery.GetType(), "_objectQuery")
                .GetValue(internalQuery) as ObjectQuery<T>;
        }

        private static FieldInfo FindPrivateField(System.Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return field;
            }
            return null;
        }
    }

    
}
