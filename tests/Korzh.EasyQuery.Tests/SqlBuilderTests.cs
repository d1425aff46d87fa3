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
            Assert.Contains("INNER JOIN", builder.Result.SQL);
            using var conn = TestModel.OpenDb();
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void ParameterizedSqlCarriesTheValuesAsParameters()
        {
            var q = TestModel.BigOrdersQuery(TestModel.Create());
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            builder.Options.UseParams = true;
            Assert.True(builder.Build());
            var p = Assert.Single(builder.Result.Params);
            Assert.Contains("@" + p.Id, builder.Result.SQL);
            Assert.DoesNotContain("100", builder.Result.SQL);
            using var conn = TestModel.OpenDb();
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL, builder.Result.Params));
        }

        [Fact]
        public void OptionalLinkIsBuiltAsOuterJoin()
        {
            var m = TestModel.Create();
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
            Assert.Equal(new[] { "4" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void NoPathBetweenTablesIsAModelError()
        {
            var m = TestModel.Create();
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
