/*
 * Turns a grid cell's stored drop-down value into display text by finding the matching item in the
 * column's items and reading its display member. The row record and the cell value arrive from the
 * multi-binding built by GridDropDownColumn. Items come from the column's ItemsSourceSelector when
 * one is set, otherwise from its ItemsSource. Generic lists are looked up through a per-converter
 * dictionary cache. Other enumerables are scanned item by item, with separate handling for dynamic
 * objects, DataRowView rows and plain objects. Conversion runs one way only.
 */
using System;
using System.Data;
using System.Collections;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using Syncfusion.Dynamic;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls.Syncfusion
{
    internal class DropDownDisplayConverter : IMultiValueConverter
    {
        private readonly GridDropDownColumn _column;
        private DynamicHelper? _dynamicHelper = null;
        /// <summary>
        /// Maps a list key (hash code plus count) to a dictionary from value-member value to item
        /// for that list.
        /// </summary>
        private readonly Dictionary<string, Dictionary<object, object>> _listCache = new Dictionary<string, Dictionary<object, object>>();

        public DropDownDisplayConverter(GridDropDownColumn column)
        {
            _column = column;
        }

        private DynamicHelper DynamicHelper
        {
            get
            {
                _dynamicHelper ??= new DynamicHelper();
                return _dynamicHelper;
            }
        }

        public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // values[0] is the row record and values[1] is the cell value, in the order
            // GridDropDownColumn adds its bindings.
            var name = values?[0];
            var value = values?[1];

            // A null or unset value, or a missing record, leaves the cell empty.
            if (value == null || name == null || value == DependencyProperty.UnsetValue)
            {
                return null;
            }

            //get the value and display number of the drop down list of items
            string? displayMember = _column.DisplayMember;
            string? valueMember = _column.ValueMember;

            // The nullable flags cache the item-kind test, so the first item checked decides
            // whether every later item is treated as dynamic or as a DataRowView.
            bool? isDynamicObject = null;
            bool? isDataRowView = null;

            // A list lookup needs both members: with only a display member it is read from the
            // value itself, otherwise the value is shown unchanged.
            if (string.IsNullOrEmpty(valueMember) || string.IsNullOrEmpty(displayMember))
            {
                if (!string.IsNullOrEmpty(displayMember))
                {
                    var valueDataType = value.GetType();
                    if (isDynamicObject ?? (isDynamicObject = DynamicHelper.CheckIsDynamicObject(valueDataType)) == true)
                    {
                        return DynamicHelper.GetValue(value, displayMember);
                    }
                    else if (isDataRowView ?? (isDataRowView = valueDataType == typeof(DataRowView)) == true)
                    {
                        return (value as DataRowView)?[displayMember];
                    }

                    return value.GetPropertyValue(displayMember);
                }

                return value;
            }

            IEnumerable? items = null;
            if (_column.ItemsSourceSelector != null)
            {
                items = _column.ItemsSourceSelector.GetItemsSource(name, parameter);
            }
            else
            {
                items = _column.ItemsSource;
            }

            if (items == null)
            {
                return null;
            }

            // Lists recognised as generic use the cached dictionary, so repeated lookups become
            // hash hits instead of scans.
            if (items.IsGenericList())
            {
                return GetListValue(items as IList, value, valueMember, displayMember);
            }
            else
            {
                var enumerator = items.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var itemType = enumerator.Current.GetType();
                    if (isDynamicObject ?? (isDynamicObject = DynamicHelper.CheckIsDynamicObject(itemType)) == true)
                    {
                        // Matching uses value.Equals, so a boxed int 5 does not match a long 5
                        // held by the item.
                        var eq = value.Equals(DynamicHelper.GetValue(enumerator.Current, valueMember));
                        if (eq)
                        {
                            if (!string.IsNullOrEmpty(displayMember))
                            {
                                return DynamicHelper.GetValue(enumerator.Current, displayMember);
                            }
                            return enumerator.Current;
                        }
                    }
                    else if (isDataRowView ?? (isDataRowView = itemType == typeof(DataRowView)) == true)
                    {
                        var row = enumerator.Current as DataRowView;
                        if (value.Equals(row[valueMember]))
                        {
                            return row[displayMember];
                        }
                    }
                    else
                    {
                        var propertyValue = enumerator.Current.GetPropertyValue(valueMember);
                        if (propertyValue != null && propertyValue.Equals(value))
                        {
                            if (!string.IsNullOrEmpty(displayMember))
                            {
                                return enumerator.Current.GetPropertyValue(displayMember);
                            }
                            return enumerator.Current;
                        }
                    }
                }
            }

            return null;
        }

        public object?[]? ConvertBack(object? value, Type?[]? targetTypes, object? parameter, CultureInfo culture)
        {
            return null;
        }

        private object? GetListValue(IList? list, object value, string? valueMemberPath, string? displayMemberPath)
        {
            // A value that is not among the list's keys yields null, which leaves the cell blank.
            var dict = GetListCache(list, valueMemberPath);
            if (dict?.ContainsKey(value) == true)
            {
                return dict[value].GetPropertyValue(displayMemberPath);
            }
            return null;
        }

        private Dictionary<object, object>? GetListCache(IList? list, string? valueMemberPath)
        {
            if (list == null)
            {
                return null;
            }

            // The key joins the hash code and the count as text, for example hash 1234 with 3
            // items gives "12343", so a change in the list's count builds a new dictionary.
            var listCacheKey = list.GetHashCode().ToString() + list.Count;
            var dict = _listCache.GetValue(listCacheKey, null);
            if (dict == null)
            {
                dict = new Dictionary<object, object>();
                foreach (var item in list)
                {
                    var key = item.GetPropertyValue(valueMemberPath);
                    // Items with a null key are skipped, and when keys repeat the first item wins.
                    if (key != null && !dict.ContainsKey(key))
                    {
                        dict.Add(key, item);
                    }
                }

                // Empty dictionaries are not cached, so a list with no keyed items is scanned
                // again on each call.
                if (dict.Count > 0)
                {
                    _listCache.Add(listCacheKey, dict);
                }
            }
            return dict;
        }
    }
}
