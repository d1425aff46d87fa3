/*
 * Changes collections in place by removing or merging items, copies them into observable or
 * grouped collections, compares their contents and reads dictionary values with a fallback.
 * FlattenPreOrder turns a tree into a lazy depth-first sequence, given a selector for each node's
 * children. Equality everywhere is the element type's default equality.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalroNia.Wpf.Extensions
{
    public static class CollectionExtensions
    {
        public static int Remove<T>(this ICollection<T> coll, Func<T, bool> condition)
        {
            // Matches are copied to a list first so the collection is not changed while it is
            // being enumerated; the result counts only removals that succeeded.
            var toRemove = (from x in coll where condition(x) select x).ToList();
            int removedCounter = 0;

            foreach (var item in toRemove)
            {
                if (coll.Remove(item))
                    removedCounter++;
            }

            return removedCounter;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> coll)
        {
            return new ObservableCollection<T>(coll);
        }

        public static IEnumerable<T> FlattenPreOrder<T>(
            this T source,
            Func<T, IEnumerable<T>> selector)
        {
            // Wraps the single root in an array so both overloads share one traversal.
            return new[] { source }.FlattenPreOrder(selector);
        }

        public static IEnumerable<T> FlattenPreOrder<T>(
            this IEnumerable<T> source,
            Func<T, IEnumerable<T>> selector)
        {
            // Children are pushed in reverse so the first child is popped next. For A with
            // children B and C, where B has child D, the order is A, B, D, C. The selector must
            // return a sequence, empty for leaves, never null.
            var stack = new Stack<T>();
            source.Reverse().ForEach(x => stack.Push(x));

            while (stack.Count > 0)
            {
                var next = stack.Pop();
                yield return next;
                foreach (var child in selector(next).Reverse())
                    stack.Push(child);
            }
        }

        public static bool ContentEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Compares as sets, ignoring counts and order, so {1, 1, 2} equals {2, 1}.
            return first.Except(second).Count() == 0 &&
                   second.Except(first).Count() == 0;
        }

        /// <summary>
        /// This overload is chosen by the struct constraint; it returns TV?, so a missing key
        /// yields null by default and can be told apart from a stored zero.
        /// </summary>
        public static TV? GetValue<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV? defaultValue = default) where TV : struct
        {
            if (!dict.TryGetValue(key, out var value))
                return defaultValue;
            return value;
        }

        public static TV GetValue<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV defaultValue = default) where TV : class
        {
            if (!dict.TryGetValue(key, out TV value))
                return defaultValue;
            return value;
        }

        /// <summary>
        /// Convert a list to a dictionary grouping the items with the same key
        /// </summary>
        /// <typeparam name="TK"></typeparam>
        /// <typeparam name="TV"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static Dictionary<TK, List<TV>> ToDictionary<TK, TV>(this IList<TV> list, Func<TV, TK> keySelector)
        {
            // Items keep their input order inside each key's list; a null key throws.
            Dictionary<TK, List<TV>> dictionary = new Dictionary<TK, List<TV>>();
            foreach (var item in list)
            {
                var prop = keySelector(item);
                if (dictionary.ContainsKey(prop))
                    dictionary[prop].Add(item);
                else
                    dictionary.Add(prop, new List<TV>() { item });
            }
            return dictionary;
        }

        public static void Merge<T>(this ICollection<T> destination, IEnumerable<T> source)
        {
            // Afterwards destination holds the distinct items of source. Missing ones are appended
            // once each, then items absent from source are removed, and shared items stay where
            // they are.
            var newItems = source.Except(destination);
            foreach (var newItem in newItems)
                destination.Add(newItem);

            var toDelete = destination.Except(source).ToList();
            foreach (var deleteItem in toDelete)
                while (destination.Remove(deleteItem)) { }
        }
    }
}
