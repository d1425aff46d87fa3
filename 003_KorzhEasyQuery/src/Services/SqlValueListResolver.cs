/*
 * Supplies list items for SQL-list editors by running the editor's SQL on a connection that is
 * created lazily and reused. Non-empty extra parameters are spliced into the statement as
 * AND-joined equality conditions, with their values bound as command parameters. Each result row
 * becomes an item: column 0 gives the value, and column 1, if present, gives the text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Extensions.Logging;

using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.Services {

    public class SqlValueListResolverException : Exception {
        public SqlValueListResolverException(string message) : base(message) { }
    }

    /// <summary>
    /// This implementation resolves values from a given database using SQL commands.
    /// It provides Aliases and full support for ExtraParams.
    /// </summary>
    public class SqlValueListResolver : IValueListResolver {

        /// <summary>
        /// Parameter keys are inserted into the SQL text as column names, so only word characters,
        /// dots and square brackets are accepted.
        /// </summary>
        private static readonly Regex _paramKeyRegex = new Regex(@"^[\w\.\[\]]+$");

        /// <summary>
        /// Created on first use through the resolver, then kept for later calls and reopened
        /// whenever it is not open.
        /// </summary>
        private DbConnection _connection;
        private readonly Func<DbConnection> __connectionResolver;

        public SqlValueListResolver(Func<DbConnection> connectionResolver) {
            __connectionResolver = connectionResolver;
        }

        /// <summary>
        /// Returns false for editors that are not SQL-list editors. Any failure, including invalid
        /// parameter names, is rethrown wrapped with the editor id, the message and the stack
        /// trace.
        /// </summary>
        public bool TryGetValues(ListRequestOptions options, out IEnumerable<ListItem> result) {
            try {
                if (options.Editor is SqlListValueEditor sqlEditor) {
                    result = GetListBySql(sqlEditor.SQL, options);
                    return true;
                }
                result = null;
                return false;
            }
            catch (Exception ex) {
                throw new SqlValueListResolverException($"Cannot resolve SQLList({options.EditorId}: {ex.Message}. Stack Trace: {ex.StackTrace}");
            }
        }

        private DbConnection OpenConnection() {
            if (_connection == null) {
                _connection = __connectionResolver();
            }
            if (_connection.State != ConnectionState.Open) {
                _connection.Open();
            }
            return _connection;
        }

        protected IEnumerable<ListItem> GetListBySql(string sql, ListRequestOptions options = null) {

            var res = new List<ListItem>();

            OpenConnection();

            var command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;

            // Parameters with null or empty values are dropped, so they do not filter the list.
            // When options is null, the SQL runs unchanged.
            var extraParams = options?.ExtraParams.Where(kv => !string.IsNullOrEmpty(kv.Value)).ToDictionary(kv => kv.Key, kv => kv.Value);
            if (extraParams != null && extraParams.Count > 0) {
                // Captures the text between "@{{" and "}}" in the editor's own parameter
                // definition, e.g. "@{{Customer.Country}}" gives "Customer.Country". That name is
                // used to find the model attribute whose data type sets the parameter's DbType.
                var attrRegex = new Regex(@"@{{(.*?)}}");
                var aliasConditions = string.Join(" AND ", extraParams.Select(kv => {
                    if (!_paramKeyRegex.IsMatch(kv.Key)) {
                        throw new SqlValueListResolverException($"Invalid parameter name: {kv.Key}");
                    }
                    var paramName = SqlUtils.ToParameterName(kv.Key);
                    var prm = command.CreateParameter();
                    prm.ParameterName = paramName;
                    string fieldName = null;
                    if (options.Editor.ExtraParams.TryGetValue(kv.Key, out var extraParam)) {
                        var match = attrRegex.Match(options.Editor.ExtraParams[kv.Key]);
                        if (match.Success) {
                            fieldName = match.Groups[1].Value;
                        }
                    }
                    
                    // Without a field name the parameter is typed as a string. If a field name is
                    // found but matches no attribute, the provider's default DbType is kept.
                    if (fieldName != null) {
                        var entityAttr = options.Manager.Model.FindEntityAttr(fieldName);
                        if (entityAttr != null) {
                            prm.DbType = SqlUtils.DataTypeToDbType(entityAttr.DataType);
                        }
                    }
                    else {
                        prm.DbType = System.Data.DbType.String;
                    }
                    
                    prm.Value = kv.Value;
                    command.Parameters.Add(prm);

                    // Each condition pairs the raw key with the name SqlUtils.ToParameterName
                    // produced, and the conditions are joined with " AND ".
                    return $"{kv.Key}={paramName}";

                }));
                // The first "WHERE" found anywhere in the text is used, and the new conditions are
                // inserted right after it, followed by AND before the existing predicate, which is
                // wrapped in parentheses up to GROUP BY, ORDER BY or the end. Without
                // a WHERE, the clause goes before GROUP BY, or else before ORDER BY, or else at
                // the end.
                string upSQL = sql.ToUpperInvariant();
                int whereIndex = upSQL.IndexOf("WHERE", StringComparison.InvariantCultureIgnoreCase);
                if (whereIndex >= 0) {
                    //WHERE exists
                    int predicateEnd = upSQL.IndexOf("GROUP BY", whereIndex, StringComparison.InvariantCultureIgnoreCase);
                    if (predicateEnd < 0) predicateEnd = upSQL.IndexOf("ORDER BY", whereIndex, StringComparison.InvariantCultureIgnoreCase);
                    if (predicateEnd < 0) predicateEnd = sql.Length;
                    sql = sql.Insert(predicateEnd, ") ").Insert(whereIndex + "WHERE".Length, " " + aliasConditions + " AND (");
                }
                else {
                    //trying to find "GROUP BY" or "ORDER BY" clauses
                    int tailIndex = upSQL.IndexOf("GROUP BY", StringComparison.InvariantCultureIgnoreCase);
                    if (tailIndex < 0) tailIndex = upSQL.IndexOf("ORDER BY", StringComparison.InvariantCultureIgnoreCase);
                    if (tailIndex >= 0) {
                        sql = sql.Insert(tailIndex, " WHERE " + aliasConditions + " ");
                    }
                    else {
                        sql = sql + " WHERE " + aliasConditions;
                    }
                }
            }
            command.CommandText = sql;
            // Sequential access requires columns to be read in index order, which reading column 0
            // and then column 1 satisfies.
            var reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
            // The thread culture is set to en-US while values are converted, so numbers and dates
            // become en-US strings whatever the caller's culture. The finally block restores it
            // even if reading fails.
            var ci = Thread.CurrentThread.CurrentCulture;
            try {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                while (reader.Read()) {
                    var value = reader.GetValue(0).ToString();
                    // A single-column query uses the value as its own display text.
                    var text = reader.FieldCount > 1 ? reader.GetValue(1).ToString() : value;
                    res.Add(new ListItem(value, text));
                }
            }
            finally {
                Thread.CurrentThread.CurrentCulture = ci;
                reader.Dispose();
                command.Dispose();
            }
            return res;
        }
    }
}
