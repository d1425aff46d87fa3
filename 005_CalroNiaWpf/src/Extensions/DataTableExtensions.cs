/*
 * Turns each row of a DataTable into an ExpandoObject whose members are the row's columns, so
 * callers can read values through dynamic member access. Column names can be renamed through a
 * mapping, and values can be converted per column through ConvertDbValue. DBNull always becomes
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace CalroNia.Wpf.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Convert a DataTable to a list of dynamic object
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="conversions">If null, values are returned as database values</param>
        /// <returns></returns>
        public static List<dynamic> ToDynamic(this DataTable dt, IDictionary<string, Type> conversions = null, IDictionary<string, string> columnMapping = null)
        {
            // A null table gives null, while an empty one gives an empty list.
            if (dt == null) return null;

            var dynList = new List<dynamic>(dt.Rows.Count);

            foreach (DataRow row in dt.Rows)
            {
                dynamic dyn = new ExpandoObject();
                dynList.Add(dyn);
                var dic = (IDictionary<string, object>)dyn;

                foreach (var column in dt.Columns.Cast<DataColumn>())
                {
                    var dbColName = column.ColumnName;
                    // With a mapping, a column not listed in it gets null from GetValue and is
                    // left out of the object.
                    var memberName = (columnMapping == null) ? dbColName : columnMapping.GetValue(dbColName);
                    if (memberName != null)
                        dic[memberName] = GetValue(dbColName, row[column], conversions);
                }
            }

            return dynList;
        }

        private static object GetValue(string columnName, object dbValue, IDictionary<string, Type> conversions)
        {
            if (dbValue == DBNull.Value)
                return null;
            if (conversions != null && conversions.ContainsKey(columnName))
                return dbValue.ConvertDbValue(conversions[columnName]);
            return dbValue;
        }
    }
}
