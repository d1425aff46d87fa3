/*
 * Converts a DbQuery into SQL by filling one SqlStatement clause by clause. Build copies the
 * paging options and chooses plain or parameterized output. BuildParamSQL only sets the inherited
 * _isParamMode flag around an ordinary BuildSQL call. BuildSQLEx always runs in the same order:
 * validate, reset, collect the used tables, and arrange them into a tree of ResultTableNode
 * objects joined by TableLinks. It then writes the WHERE and HAVING conditions and extra
 * conditions, and finally the FROM, ORDER BY, SELECT and GROUP BY clauses. The steps pass state
 * through _usedTables, _needGroupBy and _hasSQL1Joins, and every tree walk starts at
 * Result.RootNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.Db
{
    /// <summary>
    /// <b>SqlQueryBuilder</b> generates SQL code expression for the given <c>DbQuery</c> - the query built on <see cref="DbModel"/>.
    /// </summary>
    public class SqlQueryBuilder : DbQueryBuilder
    {
        /// <summary>
        /// Tables used by the query, fetched again on every BuildSQLEx. BuildJoins may insert the
        /// primary table at the front, and LinkResultNode gives this list to its TablePathFinder.
        /// Its Count decides where in-join conditions go: with one table they go to WHERE, with
        /// more they go into a join.
        /// </summary>
        TableList _usedTables;

        /// <summary>
        /// Set by GenerateTableJoins once it emits a comma-separated join and cleared by
        /// BuildFromClause before each FROM generation. BuildSQLEx reads it afterwards to add the
        /// link predicates, which such joins lack, to WHERE.
        /// </summary>
        bool _hasSQL1Joins;
        /// <summary>
        /// Cleared by ResetSqlBuilder and set by any enabled aggregate column or any accepted
        /// HAVING condition. BuildGroupClause emits nothing unless it is true, so both setters must
        /// run before it.
        /// </summary>
        internal bool _needGroupBy;
        /// <summary>
        /// Receives Offset and Limit from Options on each Build. BuildOrderClause passes them to
        /// the dialect's limit template, and a Limit of 0 or less adds no limit at all.
        /// </summary>
        public ResultSetPortion Portion { get; } = new ResultSetPortion();

        /// <summary>
        /// Creates a new instance of the <see cref="SqlQueryBuilder"/> class for the given <c>DbQuery</c>.
        /// </summary>
        /// <param name="query">DbQuery object.</param>
        public SqlQueryBuilder(DbQuery query) : base(query)
        {
            // The model must hold at least one table. Checking here, at construction, lets every
            // later build use Model.Tables without testing it.
            var dbModel = query.Model as DbModel;
            CheckModel(dbModel);
            // The statement object is created once and reused: each build clears and refills it
            // rather than replacing it. The factory is virtual and runs from this constructor, so
            // an override executes before a derived class's constructor body.
            Result = CreateSqlStatement();
        }

        /// <summary>
        /// Overridable factory, so a derived builder can return its own SqlStatement subclass.
        /// </summary>
        protected virtual SqlStatement CreateSqlStatement()
        {
            return new SqlStatement(this);
        }

        /// <summary>
        /// Throws for a model that has no tables, because joins, the FROM clause and condition
        /// rendering all need table metadata.
        /// </summary>
        private void CheckModel(DbModel model)
        {
            if (model.Tables.Count == 0)
            {
                throw new NotEnoughModelInfo("Can't build SQL query over this model. \n"
                    + "Either this model is empty or was loaded from some context class. \n"
                    + "Consider using LoadFromDbContext method to load your model instead of LoadFromEntityType or LoadFromEntityContext");
            }
        }

        /// <summary>
        /// Hides the base Result with a typed view. The setter writes through to the base, so both
        /// views refer to one object; the getter's cast throws if the base holds a different type.
        /// </summary>
        public new SqlStatement Result
        {
            get { return (SqlStatement)base.Result; }
            set { base.Result = value; }
        }

        /// <summary>
        /// Validates the <see cref="DbQuery"/> and generates a statement in the appropriate SQL syntax.
        /// The resulting SQL is stored in the <see cref="Result"/> property of the <see cref="SqlQueryBuilder"/>.
        /// The generated code will be either SQL(all generated entity codes are embedded as a textual code of selected/filtered objects) or Parameterized SQL (that contains placeholders for the entity parameters).
        /// </summary>
        /// <returns>True- syntax was built successfully.</returns>

        public override bool Build()
        {
            // Copied before either path runs, so the ORDER BY built later sees the current options
            // and not those of an earlier build.
            Portion.Offset = Options.Offset;
            Portion.Limit = Options.Limit;

            // Either path ends in BuildSQLEx with no extra columns and no literal extra
            // conditions.
            if (!Options.UseParams)
            {
                return BuildSQL();
            }
            else
            {
                return BuildParamSQL();
            }
        }

        /// <summary>
        /// Validates the <see cref="DbQuery"/> and generates a code in the appropriate SQL syntax.
        /// The resulting SQL is stored in the <see cref="Korzh.EasyQuery.Db.SqlQueryBuilder.Result"/> property of the <see cref="SqlQueryBuilder"/>.
        /// The generated code is the SQL one (all generated entity codes are embeded as a textual code of selected/filtered objects)
        /// </summary>
        public bool BuildSQL()
        {
            // Empty strings mean no appended SELECT columns and no appended WHERE text.
            return BuildSQLEx("", "");
        }

        /// <summary>
        /// Checks that the <see cref="SqlQueryBuilder.Query"/> has all the necessary attributes and conditions showing that it is ready for building.
        /// </summary>
        public bool CanBuild
        {
            // Only reads the query and builds nothing. It needs a root and at least one used
            // table, plus a column, a sorted-only column or an enabled condition. Only the root's
            // direct conditions are checked, so an enabled condition inside a disabled group does
            // not count.
            get
            {
                if (Query.Root == null || Query.GetUsedTables().Count == 0)
                {
                    return false;
                }

                if (Query.Columns.Count > 0)
                {
                    return true;
                }

                if (Query.JustSortedColumns.Count > 0)
                {
                    return true;
                }

                for (int i = 0; i < Query.Root.Conditions.Count; i++)
                {
                    if (Query.Root.Conditions[i].IsEnabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Validates the <see cref="DbQuery"/> and generates a parameterized code in the appropriate SQL syntax.
        /// The resulting SQL is stored in <see cref="Result"/> the property of the <see cref="SqlQueryBuilder"/>.
        /// The generated code is the Parameterized SQL (that is containing placeholders for the entity parameters)
        /// </summary>
        public bool BuildParamSQL()
        {
            var result = false;
            // The flag is raised for this call only. The finally block lowers it even if BuildSQL
            // throws, so a later plain build never emits placeholders.
            _isParamMode = true;
            try
            {
                result = BuildSQL();
            }
            finally
            {
                _isParamMode = false;
            }

            return result;
        }

        // Extra actions required:
        // 1. extraColumns: renders extra columns just at the end of SELECT clause
        // 2. extraConditions: renders extra conditions at the end of WHERE clause
        // resets themselves after each command
        public bool BuildSQLEx(string extraColumns, string extraConditions = "")
        {
            // CHECK if SQL-build is possible at all for the current syntax
            if (Formats.SqlSyntax == SqlSyntax.EntitySql)
                throw new Error("SqlQueryBuilder can't be used to build Entity SQL. Use EntitySqlQueryBuilder instead");

            //Validate if can build.
            Query.Validate();

            //Reset generated sql parameters.
            ResetSqlBuilder();

            // Fetched again each time because the query can change between builds. BuildJoins and
            // LinkResultNode then work on this list.
            _usedTables = Query.GetUsedTables();

            //Reset result parameters
            Result.RootNode = null;
            // Clears clauses left from a previous build; the same statement object is reused.
            Result.ClearAll();

            // Stored on the query so BuildSelectClause can append it; it stays there until the
            // next build overwrites it.
            Query.ExtraColumns = extraColumns;

            //------ And now build parts of the sql ---
            BuildJoins();
            // Order matters. Conditions need Result.RootNode, set by BuildJoins, for {mainTable}
            // and join routing. ProcessColumns and both condition passes must finish before
            // BuildGroupClause because they set _needGroupBy.
            ProcessColumns();
            // The same condition tree is walked twice. The flag makes the first pass accept only
            // non-HAVING conditions and the second only HAVING ones.
            ProcessConditionGroup(Query.Root, false, "  ");//Process WHERE Clause
            ProcessConditionGroup(Query.Root, true, "  ");//Process HAVING Clause
                                                          //if not empty extra conditions
            if (!Query.ExtraConditions.IsEmpty)
            {
                // AND is inserted only when WHERE already has text, so the clause never starts
                // with an operator. The extra group then adds its own brackets.
                if (!string.IsNullOrEmpty(Result.WhereClause.Trim()))
                    Result.AddToWhereClause(" AND ");
                ProcessConditionGroup(Query.ExtraConditions, false, "  ");
            }
            //add passed extra condition as a string
            if (!string.IsNullOrEmpty(extraConditions))
            {
                if (!string.IsNullOrEmpty(Result.WhereClause.Trim()))
                    Result.AddToWhereClause(" AND ");
                // The caller's text is appended verbatim, after the query's own conditions.
                Result.AddToWhereClause(extraConditions);
            }
            //Add extra tables conditions
            AddTablesExtraConditions(Result.RootNode);

            // FROM comes first because generating it sets _hasSQL1Joins, which is checked below.
            // Under LegacyPaging, BuildSelectClause calls BuildOrderClause again for its window
            // function.
            Result.FromClause = BuildFromClause();
            Result.OrderClause = BuildOrderClause();
            Result.SelectClause = BuildSelectClause();
            Result.GroupClause = BuildGroupClause();


            //add conditions responsible for Left, Right, Full joins in case of SQL 1 standard
            if (_hasSQL1Joins)
            {
                // Comma joins carry no ON, so link predicates go in front of the existing WHERE.
                // For example, with link text A.Id = B.AId and WHERE ( B.X > 1 ), the result is
                // A.Id = B.AId AND ( B.X > 1 ).
                var outerJoinsClause = AddSQL1Joins();
                if (!string.IsNullOrEmpty(Result.WhereClause))
                    Result.WhereClause = outerJoinsClause + " AND " + Result.WhereClause;
                else
                    Result.WhereClause = outerJoinsClause;
            }

            // Keeps a snapshot of the assembled text, taken after every clause is final.
            Result.BuiltSQL = Result.SQL;
            // Success means a root node exists. BuildJoins throws when no table is used, so most
            // failures reach the caller as exceptions.
            return Result.RootNode != null;
        }

        //Adds some extra conditions to WHERE statement.
        private void AddTablesExtraConditions(ResultTableNode resultNode)
        {
            // Depth-first walk from the root. Each table that has an ExtraCondition adds it on a
            // new line after AND, or as the first WHERE text when the clause is empty.
            Table table = resultNode.Table;

            //Extra Table Conditions
            if (!string.IsNullOrEmpty(table.ExtraCondition))
            {
                if (!string.IsNullOrEmpty(Result.WhereClause))
                    Result.AddToWhereClause(Formats.GetEolSymbol() + " AND ");

                AddExtraConditionToWhere(Formats, table.ExtraCondition);
            }

            foreach (ResultTableNode childNode in resultNode.ChildNodes)
                AddTablesExtraConditions(childNode);
        }

        /// <summary>
        /// Rewrites table qualifiers in raw condition text into the dialect's table expressions.
        /// Tokens build up in strBuf; at each dot the buffer is looked up as an alias and then as a
        /// name. A match maps the text plus its dot to GetSqlExpr plus a dot. Example:
        /// "Orders.Status = 1", with Orders found by name, becomes that table's SQL expression
        /// followed by ".Status = 1".
        /// </summary>
        private void AddExtraConditionToWhere(SqlFormats formats, string cond)
        {
            StringBuilder strBuf = new StringBuilder(30);
            var mapClause = new Dictionary<string, string>();
            StringTokenizer tok = new StringTokenizer(cond);
            Table tbl = null;
            string tToken = tok.FirstToken();
            while (tToken != null)
            {
                if (tToken == ".")
                {
                    // Alias first, then name. If neither matches, the dot stays in the buffer, so
                    // a dotted prefix can match at a later dot.
                    tbl = Model.Tables.FindByAlias(strBuf.ToString());
                    if (tbl == null)
                        tbl = Model.Tables.FindByName(strBuf.ToString());

                    if (tbl != null)
                    {
                        var key = strBuf.ToString() + ".";
                        // The dictionary holds each qualifier once, however often it appears in
                        // the text.
                        if (!mapClause.ContainsKey(key))
                            mapClause.Add(key, tbl.GetSqlExpr(formats) + ".");

                        // The buffer is emptied after a match so that the next qualifier starts
                        // fresh.
                        strBuf.Length = 0;
                    }
                    else
                        strBuf.Append(".");
                }
                else
                {
                    // A break token ends the current word, so text gathered so far can't be a
                    // qualifier.
                    if (tok.LastBreak == StringTokenizer.TokenType.Break)
                        strBuf.Length = 0;
                    else
                        strBuf.Append(tToken);
                }

                tToken = tok.NextToken();
            }

            // All replacements are made after the scan, so the tokenizer never reads text that is
            // being changed. Each Replace changes every occurrence in the string.
            if (mapClause.Count > 0)
            {
                foreach (string key in mapClause.Keys)
                {
                    cond = cond.Replace(key, mapClause[key]);
                }
            }
            Result.AddToWhereClause(cond);
        }

        ///<summary>
        ///Resets sql builder.
        ///</summary>
        protected void ResetSqlBuilder()
        {
            // Clears what the previous build left behind: generated parameters and the GROUP BY
            // flag.
            ResetGeneratedParams();
            _needGroupBy = false;
        }

        private void BuildJoins()
        {
            var model = Model;

            //Take into account primary table settings
            if (!string.IsNullOrEmpty(model.PrimaryTableName))
            {
                var primaryTable = model.Tables.FindByName(model.PrimaryTableName);
                if (primaryTable == null)
                {
                    // The name is tried first, then the alias; if neither matches the build stops
                    // with an error.
                    primaryTable = model.Tables.FindByAlias(model.PrimaryTableName);
                    if (primaryTable == null)
                        throw new QueryBuilderError("Can't find main table: " + model.PrimaryTableName);
                }

                _usedTables.Insert(0, primaryTable);
            }

            // The list is empty only when there is no primary table and the query uses no tables.
            if (_usedTables.Count == 0)
            {
                throw new Error(Query.Texts.Get("MsgNotInfoToBuild"));
            }
            var resultNodes = CollectResultNodes();
            // Whatever node is first after ordering becomes the root of the FROM clause and of
            // every tree walk.
            Result.RootNode = resultNodes[0];
        }
        /// <summary>
        /// Collects ResultTableNode objects for all used tables.
        /// </summary>
        private List<ResultTableNode> CollectResultNodes()
        {
            // Creates one node per used table. For more than one table, each later node is linked
            // to node 0 along a path.
            var resultNodes = new List<ResultTableNode>();
            //create node for each table
            foreach (Table tbl in _usedTables)
            {
                resultNodes.Add(new ResultTableNode(tbl));
            }

            if (resultNodes.Count > 1)
            {
                //Set relations to all nodes
                for (int i = 1; i < resultNodes.Count; i++)
                {
                    var fromNode = resultNodes[i];
                    LinkResultNode(resultNodes, fromNode);
                    // Parameters named in a virtual table's expression are registered so they can
                    // be supplied when the SQL runs.
                    if (fromNode.Table is VirtualTable virtTable)
                        QueryParams.ExtractFromExpr(virtTable.Expr);
                }
                // Sorting comes after all links exist because ResultTableNodeComparer counts each
                // node's links.
                ProcessResultNodes(resultNodes);
            }
            return resultNodes;
        }

        //Sorts result nodes according to the settings
        private void ProcessResultNodes(List<ResultTableNode> resultNodes)
        {
            // LinksDirection puts higher Priority first and breaks ties by link direction.
            // TablePriority sorts ascending, lower Priority first. Any other setting keeps the
            // list order. List.Sort is not stable, so tied nodes may change places.
            if (Formats.JoinsOrder == JoinsOrder.LinksDirection)
            {
                resultNodes.Sort(new ResultTableNodeComparer());
            }
            else if (Formats.JoinsOrder == JoinsOrder.TablePriority)
            {
                resultNodes.Sort((tbl1, tbl2) => { return tbl1.Table.Priority - tbl2.Table.Priority; });
            }

            var processedTables = new List<Table>();
            // Builds the join tree by depth-first search from the first node; processedTables
            // collects tables whose subtrees are finished.
            AddResultNodeChildren(resultNodes[0], processedTables);
        }

        /// <summary>
        /// Marks the node, then makes every unvisited neighbour a child, with the connecting link
        /// as its parent link. IsProcessed stops cycles: with links A-B, B-C and C-A starting at A,
        /// the C-A link is skipped, so each table appears once.
        /// </summary>
        private void AddResultNodeChildren(ResultTableNode node, List<Table> processedTables)
        {
            node.IsProcessed = true;
            foreach (var rlink in node.Links)
            {
                // A link is stored on both of its nodes, so the current node can be either end.
                var child = (rlink.Node1 == node) ? rlink.Node2 : rlink.Node1;
                if (!child.IsProcessed)
                {
                    child.LinksToParents.Add(rlink.TableLink);
                    AddObligatoryLinks(child, processedTables);
                    node.ChildNodes.Add(child);

                    AddResultNodeChildren(child, processedTables);

                    // Added after the recursion (post-order), so AddObligatoryLinks for later
                    // siblings sees whole finished subtrees.
                    processedTables.Add(child.Table);
                }
            }
        }

        ///<summary>
        /// Adds links which should have come first 
        /// but can't in some circumstances, so they get lost 
        /// e.g. involved use of BREAK links
        ///</summary>
        private void AddObligatoryLinks(ResultTableNode node, List<Table> processedTables)
        {
            // For each finished table, every model link between it and this node's table that is
            // marked IsObligatory becomes an extra parent link. GenerateTableJoins joins all
            // parent links with AND in the ON clause.
            foreach (Table tbl in processedTables)
            {
                var tableLinks = Model.Links.FindByTables(tbl, node.Table);
                if (tableLinks.Any())
                {
                    foreach (TableLink link in tableLinks)
                    {
                        if (link.IsObligatory)
                            node.LinksToParents.Add(link);
                    }
                }
            }
        }

        /// <summary>
        /// Links the current node with previously processed nodes and outputs result as a TableNodeLink object applicable to the result node..
        /// </summary>
        protected virtual void LinkResultNode(List<ResultTableNode> resultNodes, ResultTableNode node)
        {
            // Finds a path from the first node's table to this node's table over the used tables
            // and links each pair of neighbours on it. Example: path Orders, Customers, Regions
            // with no Customers node yet: a Customers node is created, appended, and linked to
            // Orders and then to Regions.
            if (resultNodes.Count == 0)
                throw new QueryBuilderError("Result table node list is empty");

            DbModel model = Model;

            ResultTableNode curNode;
            ResultTableNode firstNode = resultNodes[0];

            var finder = new TablePathFinder(_usedTables);

            //Find path... if possible
            var path = finder.FindPath(firstNode.Table, node.Table);
            if (path != null)
            {
                //... and set relations between tables over the path
                for (var i = 0; i < path.Count - 1; i++)
                {
                    // The first model link between the two tables is used; throws if the model has
                    // none.
                    TableLink tblLink = model.Links.FindByTables(path[i], path[i + 1]).FirstOrDefault();
                    if (tblLink == null)
                        throw new System.InvalidOperationException("No link for tables "+ path[i].GetTableName() + " and " + path[i+1].GetTableName()+" ");
                    //Check for extra parameters in conditional expr for complex jouns
                    if (!string.IsNullOrEmpty(tblLink.ConditionExpr))
                        QueryParams.ExtractFromExpr(tblLink.ConditionExpr);

                    ResultTableNode prevNode = resultNodes.FirstOrDefault(nd => nd.Table == path[i]);

                    Table nextTable = path[i + 1];
                    ResultTableNode nextNode = resultNodes.FirstOrDefault(nd => nd.Table == nextTable);
                    if (nextNode == null)
                    {
                        // Intermediate tables on a path become nodes even though the query did not
                        // select from them.
                        nextNode = new ResultTableNode(nextTable);
                        resultNodes.Add(nextNode);
                    }

                    // This may turn the link into an outer join before it is attached, so that an
                    // outer join earlier on the path is not undone.
                    if (Formats.AutoOuterJoins)
                    {
                        //check if needed to convert LinkType from INNER to OUTER kind in case we have an outer link already
                        OuterLinkTypeIfNecessary(tblLink, prevNode, nextNode);
                    }

                    //Add the result node link
                    ResultTableNodeLink nodeLink = new ResultTableNodeLink(prevNode, nextNode, tblLink);
                    // The node link is stored on both ends so the later tree walk can reach it
                    // from either side.
                    prevNode.Links.Add(nodeLink);
                    nextNode.Links.Add(nodeLink);
                }
            }
            else
            {
                // With no path, Error throws, and ForceCrossJoins adds a synthetic cross link that
                // is not in the model. Any other setting leaves the node unlinked, so
                // AddResultNodeChildren never reaches it and it stays out of FROM.
                if (Query.NoPathResolution == NoPathResolution.Error)
                    throw new DataModel.Error(string.Format(Query.Texts.Get("errPathBetweenTables"), firstNode.Table.FullName, node.Table.FullName));
                else if (Query.NoPathResolution == NoPathResolution.ForceCrossJoins)
                {
                    TableLink tableLink = new TableLink();
                    tableLink.SetTable1Silently(firstNode.Table);
                    tableLink.SetTable2Silently(node.Table);
                    tableLink.LinkType = TableLinkType.Cross;
                    ResultTableNodeLink nodeLink = new ResultTableNodeLink(firstNode, node, tableLink);
                    firstNode.Links.Add(nodeLink);
                    node.Links.Add(nodeLink);
                }
            }

        }

        /// <summary>
        /// Changes the type of the given TableLink between INNER and OUTER kinds in case we have to make OUTER join
        /// to make this link correct
        /// </summary>
        protected virtual void OuterLinkTypeIfNecessary(TableLink link, ResultTableNode node1, ResultTableNode node2)
        {
            // Only inner links are changed. The link becomes Left if node1 is already reached as
            // Node2 of a Left link or as Node1 of a Right link; the same tests on node2 give
            // Right. node2 is checked only when node1 gave nothing. Within a loop the last match
            // wins.
            if (link.LinkType != TableLinkType.Inner)
                return;

            var finalLink = TableLinkType.Inner; //presumably there is no outer links at all or its a first outer link

            if (node1.Links != null)
            {
                foreach (var nodeLink in node1.Links)
                {
                    switch (nodeLink.TableLink.LinkType)
                    {
                        case TableLinkType.Left:
                            if (nodeLink.Node2.Table == node1.Table)
                                finalLink = TableLinkType.Left;
                            break;
                        case TableLinkType.Right:
                            if (nodeLink.Node1.Table == node1.Table)
                                finalLink = TableLinkType.Right;
                            break;
                    }
                }
            }

            if (finalLink == TableLinkType.Inner)
            {
                if (node2.Links != null)
                {
                    foreach (var nodeLink in node2.Links)
                    {
                        switch (nodeLink.TableLink.LinkType)
                        {

                            case TableLinkType.Left:
                                if (nodeLink.Node2.Table == node2.Table)
                                    finalLink = TableLinkType.Right;
                                break;
                            case TableLinkType.Right:
                                if (nodeLink.Node1.Table == node2.Table)
                                    finalLink = TableLinkType.Left;
                                break;
                        }
                    }
                }
            }


            switch (finalLink)
            {
                case TableLinkType.Inner:
                    break;

                case TableLinkType.Full:
                    break;

                default:
                    {
                        // Left and Right are relative to the link's Table1, so they swap when
                        // node1 is not Table1. Example: node1 gives Left, but node1 is Table2, so
                        // the link is stored as Right.
                        if (node1.Table != link.Table1)
                        {
                            if (finalLink == TableLinkType.Left)
                                finalLink = TableLinkType.Right;
                            else if (finalLink == TableLinkType.Right)
                                finalLink = TableLinkType.Left;
                        }
                    }
                    break;
            }

            link.LinkType = finalLink;
        }

        /// <summary>
        /// Processes all columns and checks whether a GROUP BY clause is needed.
        /// </summary>
        protected virtual void ProcessColumns()
        {
            // Any enabled aggregate column makes GROUP BY necessary. The flag is never cleared
            // here; ResetSqlBuilder clears it.
            foreach (QueryColumn column in Query.Columns)
            {
                if (column.IsAggregate && column.IsEnabled)
                {
                    _needGroupBy = true;
                }
            }
        }

        ///<summary>
        ///Creates conditions SQL for tables (recursively for each added subnode).
        ///Params: tblNode - table node, flag processHavingRows prevents adding HAVING conditions in loop, ident - used to generate sql nicely
        ///</summary>
        protected virtual void ProcessConditionGroup(Condition group, bool processHavingRows, string ident)
        {
            // An empty group writes nothing at all, not even brackets.
            if (group.Conditions.Count == 0)
            {
                return;
            }

            // Reused for each condition to collect its tables; tbl[0] picks the join that an
            // in-join condition attaches to.
            var tbl = new TableList();

            string openBracket;
            string groupOp;
            bool needGroupBracket = false;
            var subGroupLinking = group.Linking;

            // Or and OrNot join members with OR, all other linkings with AND. The Not variants
            // also put NOT before the group's bracket.
            if (subGroupLinking == Condition.LinkType.Or || subGroupLinking == Condition.LinkType.OrNot)
                groupOp = " OR ";
            else
                groupOp = " AND ";

            foreach (Condition cond in group.Conditions)
            {
                // XOR tests whether IsHaving matches the pass. Example: HAVING pass (true) with a
                // plain condition (false) gives true, negated to false, so it is skipped.
                if (cond.IsEnabled && !(processHavingRows ^ cond.IsHaving))
                {
                    if (cond.IsHaving)
                    {
                        _needGroupBy = true;
                    }

                    // needGroupBracket also means something has been written already: the first
                    // accepted condition opens the bracket, and later ones put the operator first.
                    if (needGroupBracket)
                    {
                        if (processHavingRows)
                            Result.AddToHavingClause(groupOp);
                        else if (cond.HasEnabled && (!cond.IsInJoin || _usedTables.Count == 1))
                            Result.AddToWhereClause(groupOp);
                    }
                    else
                    {
                        // A condition that goes into a join opens no WHERE bracket, so the next
                        // condition bound for WHERE opens it instead.
                        if (group.Linking == Condition.LinkType.OrNot || group.Linking == Condition.LinkType.AndNot)
                            openBracket = "NOT (";
                        else
                            openBracket = "(";

                        if (processHavingRows)
                        {
                            Result.AddToHavingClause(openBracket);
                            needGroupBracket = true;
                        }
                        else if (!cond.IsInJoin || _usedTables.Count == 1)
                        {
                            Result.AddToWhereClause(openBracket);
                            needGroupBracket = true;
                        }
                    }

                    if (cond.IsGroup)
                    {
                        // Nested groups recurse in the same pass, indented two spaces deeper.
                        ProcessConditionGroup(cond, processHavingRows, ident + "  ");
                    }
                    else
                    {
                        tbl.Clear();
                        cond.CollectUsedTables(tbl);
                        // Starts from the operator's template and fills its placeholders for each
                        // expression. Example: "{expr1} = {expr2}", with expression 1 rendered as
                        // Orders.Status and expression 2 as 1, becomes Orders.Status = 1.
                        var result = new StringBuilder(cond.Operator.Expr);
                        for (int i = 0; i < cond.Expressions.Count; i++)
                        {
                            // Cleared before each expression so that only escape text produced
                            // while rendering this one is appended after it.
                            EscapeDef = "";
                            var expr = cond.Expressions[i];
                            // Placeholders count from 1: expression index 0 fills {expr1}.
                            var exprIndex = i + 1;

                            string exprCondStr = CalcSQLExpr(cond, i, out IList<string> valueList);

                            string condTableName = "";
                            string condTableAlias = "";
                            string condFieldName = "";
                            // Table and field placeholders get real values only for database
                            // attributes; otherwise they become empty text.
                            if (expr.Attribute is DbEntityAttr attr)
                            {
                                if (attr.Tables.Count > 0)
                                {
                                    condTableName = attr.Tables[0].GetSqlName(Formats);
                                    condTableAlias = attr.Tables[0].GetPrimalExpr(Formats);
                                }
                                condFieldName = attr.GetSqlName(Formats, false);
                            }

                            var exStr = (exprIndex).ToString();

                            result.Replace("{expr" + exStr + "}", exprCondStr);
                            // Each list item can be addressed by itself: for a list 5,7,
                            // {expr2[0]} gets the rendered 5 and {expr2[1]} the rendered 7.
                            if (expr.Kind == DataKind.List) {
                                for (int j = 0; j < valueList.Count; j++) {
                                    result.Replace("{expr" + exStr + "[" + j.ToString() + "]}", valueList[j]);
                                }
                            }

                            result.Replace("{expr" + exStr + ".table}", condTableName);
                            result.Replace("{expr" + exStr + ".tableExpr}", condTableAlias);
                            result.Replace("{expr" + exStr + ".field}", condFieldName);

                            // {mainTable} is the root node's table, which is why joins must be
                            // built before conditions.
                            result.Replace("{mainTable}", Result.RootNode.Table.GetSqlExpr(Formats));
                            result.Append(EscapeDef);
                        }

                        ScalarExprOptions opts = ScalarExprOptions.Condition;
                        if (cond.IsParameterized)
                            opts |= ScalarExprOptions.Parameterized;

                        // Functions and then macros are expanded on the whole condition text,
                        // after all placeholders are filled.
                        ProcessFunctions(result);

                        ProcessMacros(cond, result, cond.DefaultOperand.DataType, opts | ScalarExprOptions.ProcessMacros); //processing expression for macros (@...)

                        // If the notified code reports handling, its SQL replaces the generated
                        // text entirely.
                        var args = new ConditionSqlGeneratedEventArgs(cond, result.ToString());
                        if (OnConditionSqlGenerated(args))
                        {
                            result.Length = 0;
                            result.Append(args.SQL);
                        }

                        // HAVING pass output goes to HAVING. In-join conditions go to the ON of
                        // the join for their first table when several tables are used; everything
                        // else goes to WHERE.
                        if (processHavingRows)
                        {
                            Result.AddHavingCondition(ident + result.ToString());
                        }
                        else if (cond.IsInJoin && _usedTables.Count > 1)
                        {
                            Result.AddToAppropriateJoin(tbl[0], result.ToString());
                        }
                        else
                        {
                            Result.AddCondition(ident + result.ToString());
                        }
                    }
                }
            }

            // A bracket is closed only if this group opened one.
            if (needGroupBracket)
            {
                if (processHavingRows)
                    Result.AddToHavingClause(" )");
                else
                    Result.AddToWhereClause(" )");
            }
        }

        /// <summary>
        /// Renders one expression of a condition. Later operands get the operator's wildcard
        /// symbols unless they are attributes. Constant values become literals or placeholders
        /// through CalcScalarExpr. Other expressions render themselves. Case-insensitive operators
        /// wrap the result in the dialect's lower-case function.
        /// </summary>
        private string CalcSQLExpr(Condition cond, int expIndex, out IList<string> valueList)
        {
            var opts = ScalarExprOptions.Empty;
            if (cond.Operator.CaseInsensitive)
            {
                opts |= ScalarExprOptions.CaseInsensitive;
            }
            if (cond.IsParameterized)
            {
                opts |= ScalarExprOptions.Parameterized;
            }

            EqExpression expr = cond.Expressions[expIndex];

            string value = expr.Value;

            if (expIndex > 0)
            {
                // Processing wildchars
                if (!(expr is EntityAttrExpr))
                {
                    value = AddWildSymbols(cond.Operator, value);
                }
            }

            // valueList is non-null only for constant lists.
            valueList = null;
            if (expr is ConstExpr)
            {
                if (expr.Kind == DataKind.List)
                {
                    //need to creat list of SqlExpression
                    valueList = new List<string>();

                    // Commas and semicolons both separate list items. Example: "A;B" gives two
                    // items, each passed through CalcScalarExpr, and value becomes the two results
                    // joined by a comma.
                    string delimiters = ",;";
                    StringTokenizer tokenizer = new StringTokenizer(new StringBuilder(value), delimiters, "");
                    StringBuilder valueListBuilder = new StringBuilder(value.Length);

                    string tToken = tokenizer.FirstToken();
                    while (tToken != null)
                    {
                        // The tokenizer also returns the separators as tokens; these are skipped.
                        if (delimiters.IndexOf(tToken) < 0)
                        {
                            if (valueListBuilder.Length > 0)
                                valueListBuilder.Append(",");

                            var valEx = CalcScalarExpr(cond, tToken, expr.DataType, opts);
                            valueList.Add(valEx);
                            valueListBuilder.Append(valEx);
                        }

                        tToken = tokenizer.NextToken();
                    }
                    value = valueListBuilder.ToString();
                }
                else if (expr.Kind == DataKind.Scalar)
                {
                    value = CalcScalarExpr(cond, value, expr.DataType, opts);
                }
            }
            else
            {
                // Shared Extras carry the current parameter mode and parameter set into the
                // expression's own rendering.
                Extras.IsParamMode = _isParamMode;
                Extras.Parameters = QueryParams;

                value = expr.GetSqlExpr(Formats, Extras);

                if (cond.Operator.CaseInsensitive)
                {
                    value = Formats.LowerFuncName + "(" + value + ")";
                }
            }

            return value;
        }

        public override string GetParamExpr(string id)
        {
            // Placeholder name is the dialect's prefix followed by the id; for example, prefix ":"
            // and id p1 give :p1.
            return Formats.ParameterPrefix + id;
        }

        protected override string ProcessScalarValue(Condition cnd, string value, EasyData.DataType dataType, ScalarExprOptions exprOptions)
        {
            var result = base.ProcessScalarValue(cnd, value, dataType, exprOptions);

            // The N prefix is added only to string literals that hold non-ASCII characters, only
            // outside parameter mode, and only when the dialect asks for it.
            if (dataType == EasyData.DataType.String && !_isParamMode && Formats.PrefixUnicodeConsts &&
                Utils.ContainsNonAscii(value))
                result = "N" + result;

            return result;
        }

        /// <summary>
        /// Event handler for <c>CondSqlGen</c> event
        /// </summary>
        public event ConditionSqlGeneratedEventHandler CondSqlGen;

        //Function to call <c>CondSqlGen</c> event handler.
        protected virtual void OnCondSqlGen(ConditionSqlGeneratedEventArgs e)
        {
            // Raises CondSqlGen for any subscribers.
            if (CondSqlGen != null)
                CondSqlGen(this, e);
        }

        /// <summary>
        /// Lists every result attribute of every used entity, each followed by ", ", and then cuts
        /// the final two characters off; with no such attribute it gives *.
        /// </summary>
        protected virtual string GetDefaultSelectStatement()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var entity in Query.GetUsedEntities())
            {
                if (entity.UseInResult)
                    foreach (DbEntityAttr attr in entity.Attributes)
                    {
                        if (attr.UseInResult)
                            sb.Append(attr.GetSqlExpr(Formats) + ", ");
                    }
            }
            if (sb.Length == 0)
                return "*";
            sb.Remove(sb.Length - 2, 2);
            return sb.ToString();
        }

        /// <summary>
        /// Generates tables joins.
        /// </summary>
        protected virtual string GenerateTableJoins(ResultTableNode node, List<TableLink> linksToParents, StringBuilder leftBrackets)
        {
            // Renders a node's table and then, recursively, its children. MsSql9up and EntitySql
            // use JOIN ... ON; other syntaxes use comma lists. Without LazyJoins a node's ON
            // follows its own table; with LazyJoins it comes after the node's children, as in
            // nested-join syntax.
            string strEol = Formats.GetEolSymbol();
            string joinType;

            bool useSql9 =
                (Formats.SqlSyntax == SqlSyntax.MsSql9up || Formats.SqlSyntax == SqlSyntax.EntitySql);
            //Sql92 syntax used to be default but Sql9 syntax is applicable both to Sql2000 and following versions 
            //(former default value is listed first, but it denotes the same Sql version in EntityFramework)

            StringBuilder strJoin = new StringBuilder(400);

            string tblAlias = node.Table.GetFromExpr(Formats);

            bool hasParentLinks = (linksToParents != null && linksToParents.Count > 0);

            strJoin.Append(tblAlias);

            // With BracketJoins, each non-lazy child adds ")" after its ON and "(" to the shared
            // buffer, and the root inserts that buffer at its start. Example: A with children B
            // and C gives ((A INNER JOIN B ON x) INNER JOIN C ON y).
            StringBuilder childLeftBrackets =
                Extras.LazyJoins || !hasParentLinks ?
                    new StringBuilder(20) :
                    leftBrackets;

            if (hasParentLinks && !Extras.LazyJoins && useSql9)
            {
                // The first parent link sets the join kind; cross joins and CROSS APPLY take no
                // ON.
                TableLinkType parentLinkType = linksToParents.First().LinkType;
                if (parentLinkType != TableLinkType.Cross && parentLinkType != TableLinkType.CrossApply)
                {
                    strJoin.Append(" ON ");
                    for (int i = 0; i < linksToParents.Count; i++)
                    {
                        if (i > 0) strJoin.Append(" AND ");
                        strJoin.Append(linksToParents[i].GetSqlExpr(Formats));
                    }
                }

                if (Formats.BracketJoins && leftBrackets != null)
                {
                    strJoin.Append(")");
                    leftBrackets.Append("(");
                }
            }

            foreach (ResultTableNode childNode in node.ChildNodes)
            {
                if (!useSql9)
                {
                    strJoin.Append(", " + strEol);
                    // The comma branch passes nulls, so children render with no ON and no
                    // brackets; their predicates go to WHERE later.
                    strJoin.Append("     " + GenerateTableJoins(childNode, null, null));
                    _hasSQL1Joins |= true;
                }
                else
                {
                    //Sql92 or SQL2000 syntax

                    joinType = ""; //Default......
                    // The child's first parent link sets the keyword. If that link's type is Left
                    // and the current node is its Table1, the result is LEFT OUTER JOIN. Otherwise
                    // it is RIGHT OUTER JOIN, or INNER JOIN when the dialect lacks right joins. A
                    // hash hint is inserted only when both the link and the dialect allow it, for
                    // example LEFT OUTER HASH JOIN.
                    TableLink linkToParent = childNode.LinksToParents.First();
                    string sqlHash = linkToParent.UseHash && Formats.SupportHashJoin ? " HASH " : " ";
                    var linkType = linkToParent.LinkType;
                    switch (linkType)
                    {
                        case TableLinkType.Left:
                            if (node.Table.Alias == linkToParent.Table1.Alias)
                                joinType = $"LEFT OUTER{sqlHash}JOIN"; //"LEFT OUTER JOIN";
                            else
                                if (Formats.SupportRightJoin)
                                    joinType = $"RIGHT OUTER{sqlHash}JOIN"; //"RIGHT OUTER JOIN";
                                else
                                    joinType = $"INNER{sqlHash}JOIN"; //"INNER JOIN";
                            break;
                        case TableLinkType.Right:
                            if (node.Table.Alias == linkToParent.Table1.Alias)
                                if (Formats.SupportRightJoin)
                                    joinType = $"RIGHT OUTER{sqlHash}JOIN"; //"RIGHT OUTER JOIN";
                                else//SQL server 2000 does not support RIGHT OUTER JOINs
                                    joinType = $"INNER{sqlHash}JOIN"; //"INNER JOIN";
                            else
                                joinType = $"LEFT OUTER{sqlHash}JOIN"; // "LEFT OUTER JOIN";
                            break;
                        case TableLinkType.Full:
                            joinType = $"FULL{sqlHash}JOIN"; //"FULL JOIN";
                            break;
                        case TableLinkType.Cross:
                            joinType = $"CROSS{sqlHash}JOIN"; //"CROSS JOIN";
                            break;
                        case TableLinkType.CrossApply:
                            joinType = "CROSS APPLY"; //"CROSS APPLY";
                            break;
                        default:
                            joinType = $"INNER{sqlHash}JOIN"; //"INNER JOIN";
                            break;
                    }

                    string subJoin = GenerateTableJoins(childNode, childNode.LinksToParents, childLeftBrackets);
                    strJoin.Append(strEol);
                    strJoin.Append($"     {joinType} ");
                    strJoin.Append(subJoin);
                }
            }

            if (hasParentLinks && Extras.LazyJoins && useSql9)
            {
                strJoin.Append(" ON ");
                for (int i = 0; i < linksToParents.Count; i++)
                {
                    if (i > 0) strJoin.Append(" AND ");
                    strJoin.Append(linksToParents[i].GetSqlExpr(Formats));
                }

                if (Formats.BracketJoins && leftBrackets != null)
                {
                    leftBrackets.Append("(");
                    strJoin.Append(")");
                }
            }

            //fix for MS Access
            if (Extras.LazyJoins || !hasParentLinks)
            {
                if (Formats.BracketJoins && childLeftBrackets != null)
                    strJoin.Insert(0, childLeftBrackets.ToString());
            }

            return strJoin.ToString();
        }

        /// <summary>
        /// Builds GROUP BY clause
        /// </summary>
        protected virtual string BuildGroupClause()
        {
            // Lists the enabled, visible, non-aggregate columns only when grouping is needed. A
            // comma goes in only between non-empty expressions; for columns Name, SUM(Total) and
            // City, the list holds the expressions for Name and City.
            StringBuilder result = new StringBuilder(200);
            if (_needGroupBy)
            {
                foreach (QueryColumn column in Query.Columns)
                {
                    if (!column.IsAggregate && column.IsEnabled && !column.IsHidden)
                    {
                        var val = GetGroupByExpr(column, Formats);
                        if (result.Length > 0 && !string.IsNullOrEmpty(val))
                            result.Append(", ");
                        result.Append(val);
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Builds ORDER BY clause
        /// </summary>
        protected virtual string BuildOrderClause()
        {
            // Sorted columns form the list; when paging applies, the limit template is appended
            // with {0} as Limit and {1} as Offset. If no column is sorted, "1" is written first so
            // that the template still has something to order by.
            StringBuilder result = new StringBuilder();
            foreach (QueryColumn column in Query.SortedColumns)
            {
                if (column.IsEnabled && !column.IsHidden)
                {
                    if (result.Length > 0)
                        result.Append(", ");
                    result.Append(GetOrderByExpr(column, Formats));
                }
            }

            if (Formats.SupportPaging)
            {
                if (Portion.Limit > 0 && !Formats.LegacyPaging)
                {
                    if (result.Length == 0)
                        result.Append("1");
                    result.Append(string.Format(Formats.LimitClauseTemplate, Portion.Limit, Portion.Offset));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds SELECT statement 
        /// </summary>
        protected virtual string BuildSelectClause()
        {
            StringBuilder selectClause = new StringBuilder();

            // DISTINCT is added only when the query has explicit columns.
            if (Extras.SelectDistinct && Query.Columns.Count > 0)
                selectClause.Append("DISTINCT ");

            if (!string.IsNullOrEmpty(Extras.SelectTop))
                selectClause.Append("TOP " + Extras.SelectTop + " ");

            // Explicit visible columns come first, then ExtraColumns. Without them the clause
            // falls back to entity attributes, the legacy attribute list, or *.
            if (Query.Columns.Count(c => c.IsEnabled && !c.IsHidden) > 0 || !string.IsNullOrEmpty(Query.ExtraColumns))
            {
                bool first = true;

                foreach (QueryColumn col in Query.Columns.Where(c => c.IsEnabled && !c.IsHidden))
                {
                    if (col.IsEnabled)
                    {
                        if (!first)
                            selectClause.Append(", ");
                        selectClause.Append(GetSelectExpr(col, Formats));
                        first = false;
                    }
                }
                if (!string.IsNullOrEmpty(Query.ExtraColumns))
                {
                    if (!first)
                        selectClause.Append(", ");
                    selectClause.Append(Query.ExtraColumns);
                }
            }
            else if (Formats.SqlSyntax == SqlSyntax.EntitySql)
            {
                //extra attribs for case "select *"
                var aliases = new List<string>();
                foreach (Table tb in Query.GetUsedTables())
                {
                    string alias = tb.Alias;
                    // For each used table, result attributes bound to its alias become temporary
                    // columns so that their select expressions and aliases can be reused.
                    foreach (var entity in Query.Model.EntityRoot.SubEntities)
                        foreach (DbEntityAttr attr in entity.Attributes)
                        {
                            if (attr.UseInResult && null != attr.Tables.FindByAlias(alias))
                            {
                                EntityAttrExpr expr = Query.CreateEntityAttrExpr(attr);
                                var col = Query.CreateColumn(new ColumnDescriptor(expr));
                                aliases.Add(GetSelectExpr(col, Formats));
                            }
                        }
                }
                selectClause.Append(string.Join(",", aliases.ToArray()));
            }
            else if (Formats.LegacyPaging)
            {
                selectClause.Append(GetDefaultSelectStatement());
            }
            else
            {
                selectClause.Append("*");
            }

            // Legacy paging numbers the rows with a window function. Its ORDER BY comes from the
            // order clause, else the first visible column, else the first result attribute, else
            // (SELECT NULL). With DISTINCT, DENSE_RANK is used instead of ROW_NUMBER.
            if (Formats.LegacyPaging)
            {
                var orderClause = BuildOrderClause();
                if (string.IsNullOrEmpty(orderClause))
                {
                    var cols = Query.Columns.Where(c => c.IsEnabled && !c.IsHidden);
                    if (cols.Any())
                    {
                        var firstCol = cols.First();
                        // A copy is changed so that the shared Formats keep their column-alias
                        // setting; the window's ORDER BY uses the raw expression without an alias.
                        SqlFormats oFormats = new SqlFormats();
                        oFormats.CopyFrom(Formats);
                        oFormats.UseColumnAliases = ColumnAliasesUsage.Never;
                        orderClause = GetSelectExpr(firstCol, oFormats);
                    }
                    else
                    {
                        orderClause = (Query.GetUsedEntities().FirstOrDefault(e => e.UseInResult)?.FindAttribute(a => a.UseInResult) as DbEntityAttr)?.GetSqlExpr(Formats) ?? "(SELECT NULL)";
                    }
                }
                string rowNumberFunc = Extras.SelectDistinct ? "DENSE_RANK()" : "ROW_NUMBER()";
                selectClause.Append(", " + rowNumberFunc + " OVER(ORDER BY " + orderClause + ") AS " + Formats.RowNumberAlias);
            }

            return selectClause.ToString();
        }

        /// <summary>
        /// Builds FROM statement
        /// </summary>
        protected virtual string BuildFromClause()
        {
            // Requires BuildJoins to have set the root first.
            if (Result.RootNode == null)
                throw new Error(TextResources.Get("errQueryBuilt"));

            // Reset so the flag reflects this FROM generation only.
            _hasSQL1Joins = false;
            return GenerateTableJoins(Result.RootNode, null, null);
        }

        /// <summary>
        /// Creates string representation of links between tables in SQL 1(86) syntax (only used if <c>SqlFormats.SupportSQL89Joins</c> property is set).
        /// It is called only once at the end of build process to add right conditions to the <c>WHERE</c> statement.
        /// </summary>
        private string AddSql1LinkConditions(ResultTableNode resultNode)
        {
            // Emits each child's parent-link predicates and then its descendants' predicates,
            // joined with AND. Example: A with child B (A.Id = B.AId) and grandchild C (B.Id =
            // C.BId) gives both predicates joined by AND.
            string strEol = Formats.GetEolSymbol();

            StringBuilder strJoin = new StringBuilder(200);
            foreach (ResultTableNode node in resultNode.ChildNodes)
            {
                if (strJoin.Length > 0)
                    strJoin.Append(" AND ");

                bool firstLink = true;
                foreach (TableLink link in node.LinksToParents)
                {
                    if (!firstLink)
                        strJoin.Append("AND ");
                    strJoin.Append("    " + link.GetSqlExpr(Formats) + strEol);
                    firstLink = false;
                }
                string childJoin = AddSql1LinkConditions(node);
                if (childJoin != "")
                    strJoin.Append("AND " + childJoin + strEol);
            }

            return strJoin.ToString();
        }

        //Function used in sql statement generation.
        //Produces string representation of links between tables in SQL 1(86) logics (only used if <c>SqlFormats.SupportSQL89Joins</c> property is <c>true</c>).
        //Actually it is called only once at the end to mixin right conditions to the <c>WHERE</c> statement.
        private string AddSQL1Joins() => AddSql1LinkConditions(Result.RootNode);

        /// <summary>
        /// Orders nodes for LinksDirection: higher Priority first, so priorities 5 and 3 give
        /// sign(3-5) = -1 and the first node comes first. On a tie, the node whose enabled links
        /// show its table more often as Table1 than as Table2 comes first. Example: x is Table1
        /// twice and Table2 never (net 2), y nets 0, so the result is -1 and x precedes y.
        /// </summary>
        private class ResultTableNodeComparer : IComparer<ResultTableNode>
        {
            public int Compare(ResultTableNode x, ResultTableNode y)
            {
                if (x.Table.Priority == y.Table.Priority)
                {
                    //tie-breaker
                    int xAsLeftCount = x.Links.Count(lnk => lnk.TableLink.IsEnabled && lnk.TableLink.Table2 == x.Table);
                    int xAsRightCount = x.Links.Count(lnk => lnk.TableLink.IsEnabled && lnk.TableLink.Table1 == x.Table);

                    int yAsLeftCount = y.Links.Count(lnk => lnk.TableLink.IsEnabled && lnk.TableLink.Table2 == y.Table);
                    int yAsRightCount = y.Links.Count(lnk => lnk.TableLink.IsEnabled && lnk.TableLink.Table1 == y.Table);

                    return Math.Sign((yAsRightCount - yAsLeftCount) - (xAsRightCount - xAsLeftCount));
                }
                return Math.Sign(y.Table.Priority - x.Table.Priority);
            }
        }
    }

}
