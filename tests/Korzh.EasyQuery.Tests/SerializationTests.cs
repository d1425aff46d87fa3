/*
 * Checks that a DbQuery survives JSON and XML round trips by comparing the SQL built before and
 * after. It also covers how loading handles a stored model id, an attribute missing from the
 * model, and malformed input.
 */
using Korzh.EasyQuery.Db;
using Xunit;

namespace Korzh.EasyQuery.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Uses the builder's default formats, so both sides of a comparison get the same dialect.
        /// </summary>
        private static string Sql(DbQuery q)
        {
            var builder = new SqlQueryBuilder(q);
            builder.BuildSQL();
            return builder.Result.SQL;
        }

        [Fact]
        public void JsonRoundTripGivesTheSameSql()
        {
            var m = TestModel.Create();
            var q = TestModel.BigOrdersQuery(m);
            var json = q.SaveToJsonString();
            var q2 = new DbQuery(m);
            q2.LoadFromJsonString(json);
            Assert.Equal(Sql(q), Sql(q2));
        }

        [Fact]
        public void XmlRoundTripGivesTheSameSql()
        {
            var m = TestModel.Create();
            var q = TestModel.BigOrdersQuery(m);
            q.Description = "big orders";
            var xml = q.SaveToXmlString();
            var q2 = new DbQuery(m);
            q2.LoadFromXmlString(xml);
            Assert.Equal("big orders", q2.Description);
            Assert.Equal(Sql(q), Sql(q2));
        }

        [Fact]
        public void XmlWithTheModelReferenceResolvesTheModelOnLoad()
        {
            var m = TestModel.Create();
            m.Id = "orders";
            var q = TestModel.BigOrdersQuery(m);
            q.StoreModelPath = true;
            var xml = q.SaveToXmlString();
            // The new query starts on another model instance, so only the resolver below can make
            // it end up on m.
            var q2 = new DbQuery(TestModel.Create()) { StoreModelPath = true };
            // Returns m for the stored id "orders" and null for any other.
            q2.ModelResolver = (id, ct) => System.Threading.Tasks.Task.FromResult<DataModel>(id == "orders" ? m : null);
            q2.LoadFromXmlString(xml);
            Assert.Same(m, q2.Model);
            Assert.Equal(Sql(q), Sql(q2));
        }

        [Fact]
        public void UnknownAttributeBecomesAGhostThatBlocksTheBuild()
        {
            var json = TestModel.BigOrdersQuery(TestModel.Create()).SaveToJsonString();
            var m = TestModel.Create();
            // The saved query refers to Customer.Name, which this model no longer has.
            m.EntityRoot.SubEntities[0].Attributes.RemoveAll(a => a.Id == "Customer.Name");
            var q = new DbQuery(m);
            q.LoadFromJsonString(json);
            Assert.Throws<Query.Error>(() => new SqlQueryBuilder(q).BuildSQL());
            // CleanUp drops the column on the missing attribute and keeps the Order.Total
            // condition, whose attribute still exists.
            q.CleanUp();
            Assert.Empty(q.Columns);
            Assert.Single(q.Root.Conditions);
        }

        [Fact]
        public void JsonThatIsNoObjectIsRejected()
        {
            var q = new DbQuery(TestModel.Create());
            // A JSON array at the top level is refused with BadImageFormatException.
            Assert.Throws<System.BadImageFormatException>(() => q.LoadFromJsonString("[1]"));
        }

        [Fact]
        public void XmlThatBreaksOffIsRejected()
        {
            var xml = TestModel.BigOrdersQuery(TestModel.Create()).SaveToXmlString();
            var q = new DbQuery(TestModel.Create());
            // Cutting the XML at half its length leaves elements unclosed.
            Assert.Throws<System.Xml.XmlException>(() => q.LoadFromXmlString(xml.Substring(0, xml.Length / 2)));
        }
    }
}
