/*
 * Builds SQL from DbQuery objects over TestModel and mostly runs it on the SQLite database from
 * TestModel.OpenDb, checking the first column of the returned rows. The cases cover joins,
 * parameters, hidden and extra columns, operator expressions with mapped SQL functions, outer
 * links, and list, text and negated group conditions. They also cover conditions edited in place,
 * column moves and model errors.
 */
using System.Linq;
using Korzh.EasyQuery.Db;
using Xunit;

namespace Korzh.EasyQuery.Tests
{
    public class SqlBuilderTests
    {
        [Fact]
        public void BuildsSqlThatReturnsTheRightRows()
        {
            var q = TestModel.BigOrdersQuery(TestModel.Create());
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            Assert.True(builder.BuildSQL());
            // The column and the condition sit in different tables, so Orders and Customers are
            // joined, and the model's link keeps its default type here.
            Assert.Contains("INNER JOIN", builder.Result.SQL);
            using var conn = TestModel.OpenDb();
            // Orders 2, 3 and 4 have totals over 100; they belong to Bob, Bob and Cid, sorted by
            // name.
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void ConditionMarkedAsParameterGivesAParameter()
        {
            var q = TestModel.BigOrdersQuery(TestModel.Create());
            q.Root.Conditions[0].IsParameterized = true;
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            Assert.True(builder.BuildSQL());
            var p = Assert.Single(builder.Result.Params);
            // The value 100 is replaced by a named parameter, which Rows binds under the same @
            // name.
            Assert.Contains("@" + p.Id, builder.Result.SQL);
            Assert.DoesNotContain("100", builder.Result.SQL);
            using var conn = TestModel.OpenDb();
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL, builder.Result.Params));
        }

        [Fact]
        public void ExtraColumnsFollowHiddenColumnsWithoutAStrayComma()
        {
            var q = TestModel.BigOrdersQuery(TestModel.Create());
            q.Columns[0].IsHidden = true;
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            builder.BuildSQLEx("Customers.Name");
            using var conn = TestModel.OpenDb();
            // Sorted before comparing, so only the set of names is checked.
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL).OrderBy(n => n));
        }

        [Fact]
        public void OperatorWithTwoMappedFunctionsGivesWorkingSql()
        {
            var m = TestModel.Create();
            // Each side of Equal is wrapped in the LOWER function, which the builder maps to
            // SQLite's lower($1) below, with $1 taking the wrapped expression.
            m.Operators.FindById("Equal").Expr = "{fn:LOWER({expr1})} = {fn:LOWER({expr2})}";
            var q = new DbQuery(m);
            q.AddSimpleColumn("Order.Id");
            q.Root.Conditions.Add(q.CreateSimpleCondition("Customer.Name", "Equal", "bob"));
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            builder.Formats.SqlFunctions["LOWER"] = "lower($1)";
            builder.BuildSQL();
            using var conn = TestModel.OpenDb();
            // lower('bob') matches Bob, whose orders are 2 and 3.
            Assert.Equal(new[] { "2", "3" }, TestModel.Rows(conn, builder.Result.SQL).OrderBy(n => n));
        }

        [Fact]
        public void OptionalLinkIsBuiltAsOuterJoin()
        {
            var m = TestModel.Create();
            // Marks the only link optional; the default formats then give LEFT OUTER JOIN.
            m.Links[0].LinkType = TableLinkType.Left;
            var q = TestModel.BigOrdersQuery(m);
            var builder = new SqlQueryBuilder(q);
            builder.BuildSQL();
            Assert.Contains("LEFT OUTER JOIN", builder.Result.SQL);
        }

        [Fact]
        public void ListAndTextOperatorsFilterRows()
        {
            var m = TestModel.Create();
            var q = new DbQuery(m);
            q.AddSimpleColumn("Order.Id");
            q.Root.Conditions.Add(q.CreateSimpleCondition("Customer.Name", "InList", "Bob;Cid"));
            q.Root.Conditions.Add(q.CreateSimpleCondition("Customer.Name", "StartsWith", "C"));
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            builder.BuildSQL();
            using var conn = TestModel.OpenDb();
            // InList splits its value at ";" and matches orders 2, 3 and 4, StartsWith "C" keeps
            // only Cid's, and both must hold, leaving order 4.
            Assert.Equal(new[] { "4" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void NotAllGroupNegatesTheJoinedConditions()
        {
            var q = new DbQuery(TestModel.Create());
            q.AddSimpleColumn("Order.Id");
            // "not all" negates the AND of the group: totals strictly between 100 and 300 are
            // orders 2 (150) and 3 (250), so 1 (50) and 4 (300) remain.
            q.Root.Linking = Condition.StrToLinkType("not all");
            q.Root.Conditions.Add(q.CreateSimpleCondition("Order.Total", "GreaterThan", "100"));
            q.Root.Conditions.Add(q.CreateSimpleCondition("Order.Total", "LessThan", "300"));
            var builder = new SqlQueryBuilder(q);
            builder.BuildSQL();
            using var conn = TestModel.OpenDb();
            Assert.Equal(new[] { "1", "4" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        /// <summary>The panels add a condition by its attribute only, then write ids and values into its expressions.</summary>
        [Fact]
        public void ConditionEditedInPlaceIsReportedAndReachesTheSql()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var m = TestModel.Create();
            var q = new DbQuery(m);
            q.AddSimpleColumn("Order.Id");
            var c = q.CreateSimpleCondition();
            c.BaseExpr = q.CreateEntityAttrExpr(m.FindEntityAttr("Order.Total"));
            q.Root.Conditions.Add(c);
            int changes = 0;
            // Subscribed after the condition is added, so only the edits below are counted.
            q.ConditionsChanged += (o, e) => changes++;
            // Setting the attribute id moves the condition from Order.Total to Order.Id and raises
            // ConditionsChanged.
            c.BaseExpr.Value = "Order.Id";
            Assert.True(changes > 0);
            // The second expression holds the value; the operator left in place is Equal, so the
            // query returns order 3.
            c.Expressions[1].Value = "3";
            Assert.Equal("Equal", c.Operator.Id);
            var builder = new SqlQueryBuilder(q);
            builder.BuildSQL();
            using var conn = TestModel.OpenDb();
            Assert.Equal(new[] { "3" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void MovingAColumnPastEitherEndKeepsTheOrder()
        {
            var q = TestModel.BigOrdersQuery(TestModel.Create());
            q.AddSimpleColumn("Order.Id");
            // A target of -1 or one past the end leaves the list as it is; with one sorted column,
            // moving it to 1 changes nothing either.
            q.Columns.Move(0, -1);
            q.Columns.Move(1, 2);
            q.SortedColumns.Move(0, 1);
            Assert.Equal(new[] { "Customer.Name", "Order.Id" }, q.Columns.Select(c => c.Id));
            q.Columns.Move(1, 0);
            Assert.Equal(new[] { "Order.Id", "Customer.Name" }, q.Columns.Select(c => c.Id));
        }

        [Fact]
        public void NoPathBetweenTablesIsAModelError()
        {
            var m = TestModel.Create();
            // With the only link removed, nothing joins Orders and Customers.
            m.Links.Remove(m.Links[0]);
            var builder = new SqlQueryBuilder(TestModel.BigOrdersQuery(m));
            Assert.Throws<DataModel.Error>(() => builder.BuildSQL());
        }

        [Fact]
        public void QueryWithoutModelFails()
        {
            var q = new DbQuery(null);
            Assert.Equal("The query has no data model.", Assert.Throws<Query.Error>(() => q.AddConditionGroup()).Message);
            Assert.Throws<Query.Error>(() => q.LoadFromJsonString("{\"cols\":[]}"));
        }
    }
}
