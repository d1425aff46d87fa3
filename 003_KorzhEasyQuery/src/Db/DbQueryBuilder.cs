/*
 * Base class for SQL builders. It holds the query, SQL formats, options, extras copied from the
 * query options, and the Result statement, whose parameter list receives generated parameters. A
 * scalar value goes through CalcScalarExpr: true/false macros and then named or special-date
 * macros are expanded, and ProcessScalarValue formats the text by data type. The value is then
 * either registered as a parameter or quoted as a literal. The class also escapes LIKE wildcards,
 * builds SELECT, GROUP BY and ORDER BY expressions, and raises ConditionSqlGenerated. Subclasses
 * implement Build and must set Result before parameters are used.
 */
using System;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;

using EasyData;
using Korzh.EasyQuery.Db;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery.Db
{
    /// <summary>
    /// Contains logic for building SQL queries from <see cref="Query"/> expressions.
    /// </summary>
    public abstract class DbQueryBuilder : IQueryBuilder
    {
        /// <summary>
        /// When true, every scalar becomes a parameter and wildcard escaping is skipped.
        /// </summary>
        protected bool _isParamMode = false;

        #region Public properties

        public QueryBuilderOptions Options { get; set; } = new QueryBuilderOptions();

        #endregion

        #region Public methods
        public DbQueryBuilder(DbQuery query)
        {
            Query   = query;
            Formats = new SqlFormats();

            // Extras are copied once, so later changes to the query options do not reach this
            // builder.
            Extras.CopyFrom(query.Options);
        }

        public abstract bool Build();

        #endregion

        #region Protected and private members

#region Protected and private fields
        /// <summary>
        /// The base for generated parameter IDs; ProcessScalarValue passes it through RemoveSymbols
        /// with quote and bracket characters.
        /// </summary>
        protected string condFieldName = "";

        private SqlExtras _extras = new SqlExtras();

        /// <summary>
        /// The ESCAPE clause inserted into SQL when wildcard symbols were escaped.
        /// </summary>
        protected string EscapeDef { get; set; }


#endregion


        #region Protected and private properties

        public DbQuery Query { get; private set; }

        protected QueryParamList QueryParams {
            // Reads Result.Params, so Result must be assigned before any parameter work.
            get { return Result.Params; }
        }

        public void AddExtraParams(QueryParamList extraParams)
        {
            if (extraParams != null)
            {
                // A null list is ignored.
                QueryParams.CopyFrom(extraParams, false);
            }
        }

        protected void ResetGeneratedParams()
        {
            // Resetting the generator and dropping the generated parameters lets a rebuild start
            // numbering again without old parameters left over.
            QueryParams.ResetParamIdGenerator();
            QueryParams.ClearGeneratedParams();
        }

        public SqlFormats Formats { get; private set; }

        Query IQueryBuilder.Query
        {
            get { return Query; }
        }

        public DbModel Model
        {
             get { return (DbModel)Query.Model; }
        }

        public QueryStatement Result { get; protected set; }

        IQueryStatement IQueryBuilder.Result
        {
            get { return Result; }
        }

        public virtual Type StatementType { get { return typeof(string); } }

        #endregion

        #region Protected and private methods
        protected virtual void ProcessFunctions(StringBuilder sb)
        {
            // Group 1 is the function name and group 2 its comma-separated argument text.
            var matches = Utils.FunctionRegex.Matches(sb.ToString());

            // Matches are handled from last to first, so earlier indices stay valid after each edit.
            for (int m = matches.Count - 1; m >= 0; m--)
            {
                Match match = matches[m];
                string funcName = match.Groups[1].Value;
                // Only names found in Formats.SqlFunctions are rewritten; others are left in the
                // text.
                if (Formats.SqlFunctions.TryGetValue(funcName, out string sqlFunc))
                {
                    if (match.Groups.Count > 1)
                    {
                        string[] args = match.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < args.Length; i++)
                        {
                            // Arguments fill $1, $2 in order, untrimmed: template LOWER($1) with
                            // argument x gives LOWER(x).
                            sqlFunc = sqlFunc.Replace($"${i + 1}", args[i]);
                        }
                    }

                    sb.Remove(match.Index, match.Length);
                    sb.Insert(match.Index, sqlFunc);
                }
            }
        }


        protected virtual void ProcessMacros(Condition cnd, StringBuilder sb, DataType dataType, ScalarExprOptions exprOptions)
        {
            // Boolean macros are replaced first, so they never reach the named macro lookup.
            ProcessDefaultMacros(sb, (exprOptions & ScalarExprOptions.Quoting) > 0);

            var matches = Utils.MacroRegex.Matches(sb.ToString());


            DataType outType = dataType;
            foreach (Match match in matches)
            {
                string outValue;
                string macroName = match.Groups[1].Value;

                // Special date names are tried before model macros and may change outType through
                // the ref argument.
                if (Utils.TryGetSpecialDate(macroName, Options.UseUtcTime, out var date, ref outType, out var macroText))
                {
                    outValue = DataUtils.DateTimeToInternalFormat(date, outType);
                }
                else
                {
                    outValue = Model.GetMacroValue(macroName).Value;
                }

                // With timezone offsets on, a DateTime condition keeps the DateTime type, so
                // ProcessScalarValue applies the offset.
                if(Options.UseTimezoneOffset && dataType == DataType.DateTime)
                {
                    outType = DataType.DateTime;
                }

                // A macro with an empty value is left in the text unchanged.
                if (!string.IsNullOrEmpty(outValue))
                {
                    // With Calculate set, the macro value is itself formatted, quoted or turned
                    // into a parameter before it is substituted.
                    if ((exprOptions & ScalarExprOptions.Calculate) > 0)
                        outValue = ProcessScalarValue(cnd, outValue, outType, exprOptions);

                    // Every occurrence of this macro text is replaced at once.
                    sb.Replace(match.Value, outValue);
                }
            }
        }

        protected void ProcessDefaultMacros(StringBuilder sb, bool quoting = false)
        {
            var falseV = Formats.FalseValue;
            var trueV = Formats.TrueValue;
            // Both operands are always evaluated; quoting applies only when bool values are a
            // quoted type and quoting was requested.
            if (Formats.IsQuotedType(DataType.Bool) & quoting)
            {
                falseV = "'" + falseV.Replace("'", "''") + "'";
                trueV = "'" + trueV.Replace("'", "''") + "'";
            }

            // Three spellings of each macro are accepted.
            sb.Replace("$(false)", falseV);
            sb.Replace("${{false}}", falseV);
            sb.Replace("${false}", falseV);
            sb.Replace("$(true)", trueV);
            sb.Replace("${{true}}", trueV);
            sb.Replace("${true}", trueV);
        }

        protected virtual string ProcessScalarValue(Condition cnd, string value, DataType dataType, ScalarExprOptions exprOptions)
        {
            // resValue becomes the SQL text; constValue is the raw value kept in a generated
            // parameter.
            string resValue = value, constValue = value;

            if (dataType == DataType.Date)
            {
                resValue = Utils.FormatDateTimeValue(resValue, this.Formats.DateFormat, dataType);
            }
            else if (dataType == DataType.Time)
            {
                resValue = Utils.FormatDateTimeValue(resValue, Formats.TimeFormat, dataType);
            }
            else if (dataType == DataType.DateTime)
            {
                // The query's offset in minutes is used only when UseTimezoneOffset is on;
                // otherwise 0.
                var offsetMin = Options.UseTimezoneOffset? cnd.Query.TimezoneOffset : 0;
                resValue = Utils.FormatDateTimeValue(resValue, Formats.DateTimeFormat, dataType, offsetMin);
            }
            else if (dataType == DataType.Currency)
            {
                resValue = value + Formats.MoneySuffix;
            }
            else if (dataType == DataType.Bool)
            {
                // For bool, only the parameter value is normalized; the SQL text stays raw.
                constValue = Utils.SafeParseBool(value).ToString();
            }


            // Empty input becomes a zero value: numeric types give "0" and bool gives FalseValue
            // with constant "false". This overrides the type formatting above.
            if (string.IsNullOrEmpty(value))
            {
                if (
                    dataType == DataType.Byte ||
                    dataType == DataType.Word ||
                    dataType == DataType.Int32 ||
                    dataType == DataType.Int64 ||
                    dataType == DataType.Float ||
                    dataType == DataType.Currency
                )
                {
                    resValue = "0";
                    constValue = "0";
                }
                else if (dataType == DataType.Bool)
                {
                    resValue = Formats.FalseValue;
                    constValue = "false";
                }
            }

            // Parameter mode, or a condition marked as a parameter, registers a new parameter named
            // after condFieldName; its caption is the base attribute caption plus the generated
            // suffix, and the SQL text becomes GetParamExpr of its ID.
            if (_isParamMode || (exprOptions & ScalarExprOptions.Parameterized) > 0)
            {
                string suffix = "";
                string paramId = QueryParams.GenNextParamId(condFieldName.RemoveSymbols('"', '\'', '[', ']', '`'), out suffix);
                QueryParam param = new QueryParam(paramId, dataType, constValue, true);
                param.Caption = cnd.BaseAttr.Caption + suffix;
                param.EditorId = cnd.BaseAttr.DefaultEditor?.Id;
                
                QueryParams.Add(param);

                resValue = GetParamExpr(param.Id);
            }
            else if (Formats.IsQuotedType(dataType))
            {
                // Literal quoting wraps the value in single quotes and doubles inner ones: O'Neil
                // becomes 'O''Neil'.
                resValue = "'" + resValue.Replace("'", "''") + "'";
            }

            if ((exprOptions & ScalarExprOptions.LowerCase) > 0)
            {
                // The LowerCase flag wraps whatever text was produced, parameter or literal, in
                // the lower function.
                resValue = Formats.LowerFuncName + "(" + resValue + ")";
            }

            return resValue;
        }

        protected string CalcScalarExpr(Condition cnd, string value, DataType dataType, ScalarExprOptions exprOptions)
        {
            StringBuilder sb = new StringBuilder(value);

            ProcessMacros(cnd, sb, dataType, exprOptions);


            return ProcessScalarValue(cnd, sb.ToString(), dataType, exprOptions);
        }


        public virtual string GetParamExpr(string id)
        {
            // The default parameter syntax is @ followed by the ID; subclasses can override it.
            return '@' + id;
        }

        internal string AddWildSymbols(Operator op, string s)
        {
            string wildcardAny = this.Formats.WildcardAny.ToString();
            string wildcardSingle = this.Formats.WildcardSingle.ToString();
            bool escaped = false;

            // If the client will do it we will skip this part.

            if (!_isParamMode && !string.IsNullOrEmpty(Formats.EscapeSymbol) && op.ConstValueFormat.IndexOf("{ws}") >=0)
            {
                if (s.IndexOf(wildcardAny) >= 0)
                {
                    // The escape symbol is doubled first, so escape characters already in the
                    // value are not read as escaping the wildcard.
                    s = s.Replace(Formats.EscapeSymbol, Formats.EscapeSymbol + Formats.EscapeSymbol);
                    s = s.Replace(wildcardAny, Formats.EscapeSymbol + wildcardAny);
                    escaped = true;
                }

                if (s.IndexOf(wildcardSingle) >= 0)
                {
                    // The guard keeps escape symbols from being doubled twice when both wildcard
                    // kinds occur.
                    if (!escaped)
                    {
                        s = s.Replace(Formats.EscapeSymbol, Formats.EscapeSymbol + Formats.EscapeSymbol);
                    }
                    s = s.Replace(wildcardSingle, Formats.EscapeSymbol + wildcardSingle);
                    escaped = true;
                }
            }

            // With format {ws}{const}{ws}, escape symbol \ and input 50%, the result is %50\%%.
            string result = op.ConstValueFormat.Replace("{const}", s).Replace("{ws}", wildcardAny);

            if (escaped)
            {
                // Set only when something was escaped, so the ESCAPE clause goes with escaped
                // values.
                EscapeDef = " ESCAPE '" + Formats.EscapeSymbol + "'";
            }

            return result;
        }


        public SqlExtras Extras {
            get {
                return _extras;
            }
        }

        #region Helpers for converting column expressions into SQL

        /// <summary>
        /// Gets a string expression which can be used for GROUP BY clause.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="formats"></param>
        /// <returns></returns>
        public string GetGroupByExpr(QueryColumn column, SqlFormats formats)
        {
            // Only DbEntityAttr attributes or custom SQL expressions are supported; anything else
            // throws.
            DbEntityAttr tableAttr = column.Expr.Attribute as DbEntityAttr;
            var isCustom = column.Expr is CustomSqlExpr;
            if (tableAttr == null && !isCustom)
                throw new InvalidOperationException("Can't get GROUP BY expression for a non-DbEntityAttr");

            string sbExpr = column.Expr.GetSqlExpr(formats);

            var isVirtual = (tableAttr != null && tableAttr.IsVirtual && !tableAttr.IsAggregate);


            // The condition reads as (no GroupByCalcColumns and virtual or custom) or HasSubQuery.
            // In that case only the non-aggregate parts found by ExcludeFieldsFromExpr are
            // grouped, joined by commas.
            if (!formats.GroupByCalcColumns && (isVirtual || isCustom) || column.Expr.HasSubQuery)
            {
                var notAggrExprs = SqlUtils.ExcludeFieldsFromExpr((DbModel)column.Model, sbExpr);

                StringBuilder groupByBuilder = new StringBuilder(100);
                foreach (var notAggrExpr in notAggrExprs)
                {
                    if (groupByBuilder.Length > 0)
                        groupByBuilder.Append(",");
                    groupByBuilder.Append(notAggrExpr);
                }

                return groupByBuilder.ToString();
            }

            return sbExpr;
        }


        public string GetOrderByExpr(QueryColumn column, SqlFormats formats)
        {
            string result;
            var tableAttr = column.Expr.Attribute as DbEntityAttr;
            // A plain non-aggregate attribute sorts by its expression without the custom function.
            if (tableAttr != null && !tableAttr.UseCustomFuncInOrderBy && !column.IsAggregate)
            {
                result = tableAttr.GetSqlExprWithoutCustomFunc(formats);
            }
            else
            {
                // Sort-only columns and legacy paging always use the full expression.
                if (column.IsJustSorting || formats.LegacyPaging)
                {
                    result = column.Expr.GetSqlExpr(formats);
                }
                else if (formats.OrderByStyle == OrderByStyles.ColumnIndex)
                {
                    // Column index style is 1-based: column Index 0 gives "1".
                    result = (column.Index + 1).ToString();
                }
                else if (formats.OrderByStyle == OrderByStyles.Aliases && column.UseAlias(formats))
                {
                    result = column.GetAlias(formats);
                }
                else
                {
                    result = column.Expr.GetSqlExpr(formats);
                }
            }

            // Ascending order adds nothing, which relies on the SQL default.
            if (column.Sorting == SortDirection.Descending)
                result += " DESC";

            return result;
        }


        public string GetSelectExpr(QueryColumn column, SqlFormats formats)
        {
            string result = column.Expr.GetSqlExpr(formats);
            if (column.UseAlias(formats))
            {
                // With an alias the text is expr AS alias.
                result = result + " AS " + column.GetAlias(formats);
            }

            return result;
        }

        #endregion

        #endregion

        #endregion

#region ConditionSqlGenerated event

        public event ConditionSqlGeneratedEventHandler ConditionSqlGenerated;

        /// <summary>
        /// Returns true when handlers ran, so the caller knows e.SQL may have been changed.
        /// </summary>
        internal virtual bool OnConditionSqlGenerated(ConditionSqlGeneratedEventArgs e)
        {
            if(ConditionSqlGenerated != null)
            {
                ConditionSqlGenerated(this, e);
                return true;
            }
            return false;
        }

#endregion
    }
}
