/*
 * Orders grid items by text using natural ordering, where runs of digits compare as numbers, so
 * "Chart 2" comes before "Chart 10". NaturalDynamicItemComparer reads one named entry from
 * dictionary rows. NaturalComparer<T> tries a list of text selectors on typed records in turn, and
 * the chart and query comparers select Name. Both comparers turn group headers into their key text
 * and other objects into their ToString text, and both flip the sign of the result when
 * SortDirection is descending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using iSiMAN5.App.Model.Charts;
using iSiMAN5.App.Model.Queries;
using NaturalSort.Extension;
using Syncfusion.Data;

namespace iSiMAN5.App.Comparers
{
    internal class NaturalDynamicItemComparer : IComparer<object>, IComparer, ISortDirection
    {
        /// <summary>
        /// Shared natural comparer built on the culture that is current when the type is first
        /// used.
        /// </summary>
        private static readonly IComparer<string> _comparer =
            StringComparer.CurrentCulture.WithNaturalSort();

        private readonly string _propertyName;

        public NaturalDynamicItemComparer(string propertyName)
        {
            _propertyName = propertyName;
        }

        public ListSortDirection SortDirection { get; set; }

        public int Compare(object o1, object o2)
        {
            string x;
            string y;

            if (o1 is IDictionary<string, object> object1)
            {
                // A value that is not a string becomes null and compares as null text.
                x = object1[_propertyName] as string;
            }
            else if (o1 is Group group1)
            {
                // A group header has no row data, so its key text is compared instead.
                x = group1.Key?.ToString();
            }
            else
            {
                x = o1?.ToString();
            }

            if (o2 is IDictionary<string, object> object2)
            {
                y = object2[_propertyName] as string;
            }
            else if (o2 is Group group2)
            {
                y = group2.Key?.ToString();
            }
            else
            {
                y = o2?.ToString();
            }
                    
            var compareResult = _comparer.Compare(x, y);

            // Returns only -1, 0 or 1. When x sorts after y, Ascending gives 1 and Descending
            // gives -1; any value other than Ascending counts as descending.
            if (compareResult > 0)
            {
                if (SortDirection != ListSortDirection.Ascending)
                    return -1;
                else
                {
                    return 1;
                }
            }

            if (compareResult < 0)
            {
                if (SortDirection != ListSortDirection.Ascending)
                    return 1;
                else
                {
                    return -1;
                }
            }

            return 0;
        }
    }

    internal class NaturalComparer<T> : IComparer<object>, IComparer, ISortDirection
        where T : class
    {
        private static readonly IComparer<string> _comparer =
            StringComparer.CurrentCulture.WithNaturalSort();

        private readonly Func<T, string>[] _comparerExpressions;

        public NaturalComparer(params Func<T, string>[] comparerExpressions)
        {
            _comparerExpressions = comparerExpressions;
        }

        public ListSortDirection SortDirection { get; set; }

        public int Compare(object o1, object o2)
        {
            // Selectors are tried in order, and the first one that tells the items apart decides
            // the result. For example, with two selectors and equal names, the second selector
            // decides.
            foreach (var comparerExpression in _comparerExpressions)
            {
                string x;
                string y;

                if (o1 is T record1)
                {
                    x = comparerExpression(record1);
                }
                else if (o1 is Group group1)
                {
                    // A group header has no selector value, so its key text stands in for every
                    // selector.
                    x = group1.Key?.ToString();
                }
                else
                {
                    x = o1?.ToString();
                }

                if (o2 is T record2)
                {
                    y = comparerExpression(record2);
                }
                else if (o2 is Group group2)
                {
                    y = group2.Key?.ToString();
                }
                else
                {
                    y = o2?.ToString();
                }

                var compareResult = _comparer.Compare(x, y);

                if (compareResult > 0)
                {
                    if (SortDirection != ListSortDirection.Ascending)
                        return -1;
                    else
                    {
                        return 1;
                    }
                }

                if (compareResult < 0)
                {
                    if (SortDirection != ListSortDirection.Ascending)
                        return 1;
                    else
                    {
                        return -1;
                    }
                }
            }

            // Reached when every selector compares equal, and also when no selectors were given.
            return 0;
        }
    }

    internal class ChartNameComparer : NaturalComparer<ChartDto>
    {
        /// <summary>
        /// Orders charts by Name alone.
        /// </summary>
        public ChartNameComparer()
            : base(x => x.Name)
        {
        }
    }

    internal class QueryNameComparer : NaturalComparer<QueryDto>
    {
        /// <summary>
        /// Orders queries by Name alone.
        /// </summary>
        public QueryNameComparer()
            : base(x => x.Name)
        {
        }
    }
}
