/*
 * Builds in code the two-table shop model that the EasyQuery tests share, a matching in-memory
 * SQLite database, and helpers that run SQL and build a standard query. Create links Orders to
 * Customers through CustomerId. It gives each table an entity whose attribute ids are the entity
 * name, a dot and the column. OpenDb inserts three customers and four orders, and Rows returns the
 * first column of each row as text.
 */
using System.Data.SQLite;
using EasyData;
using Korzh.EasyQuery;
using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.Tests
{
    /// <summary>A model of Customers and Orders (Orders.CustomerId = Customers.Id) and an SQLite
    /// database holding the same tables.</summary>
    internal static class TestModel
    {
        public static DbModel Create()
        {
            var m = new DbModel { Id = "shop" };
            // Added first, so the operators exist when AddEntity fills each attribute's operators
            // from the model.
            m.AddDefaultOperators();
            var cust = new DbTable { Name = "Customers" };
            var ord = new DbTable { Name = "Orders" };
            m.Tables.Add(cust);
            m.Tables.Add(ord);
            var link = new TableLink { Table1 = ord, Table2 = cust };
            // Orders.CustomerId = Customers.Id, with Orders as Table1.
            link.AddCondition(LinkCondType.Simple, "CustomerId", "Id", "=");
            m.Links.Add(link);
            AddEntity(m, "Customer", cust, ("Id", DataType.Int32), ("Name", DataType.String));
            AddEntity(m, "Order", ord, ("Id", DataType.Int32), ("Total", DataType.Float), ("CustomerId", DataType.Int32));
            return m;
        }

        private static void AddEntity(DbModel m, string name, DbTable table, params (string col, DataType type)[] cols)
        {
            var e = m.CreateEntity();
            e.Id = e.Name = name;
            m.EntityRoot.SubEntities.Add(e);
            foreach (var (col, type) in cols) {
                var a = (DbEntityAttr)m.CreateEntityAttr(e);
                // For example Order.Total gets id "Order.Total", caption and SQL expression
                // "Total", and the Float type.
                a.Id = name + "." + col; a.Caption = col; a.Expr = col; a.DataType = type;
                a.Tables.Add(table);
                a.FillOperatorsWithDefaults(m);
                e.Attributes.Add(a);
            }
        }

        public static SQLiteConnection OpenDb()
        {
            // Each call opens a new private database; its data is seen only through this
            // connection and is gone once the connection closes.
            var conn = new SQLiteConnection("Data Source=:memory:");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT);"
                + "CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Total REAL, CustomerId INTEGER);"
                + "INSERT INTO Customers VALUES (1,'Ann'),(2,'Bob'),(3,'Cid');"
                + "INSERT INTO Orders VALUES (1,50,1),(2,150,2),(3,250,2),(4,300,3);";
            cmd.ExecuteNonQuery();
            return conn;
        }

        public static System.Collections.Generic.List<string> Rows(SQLiteConnection conn, string sql, QueryParamList ps = null)
        {
            var rows = new System.Collections.Generic.List<string>();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Without parameters an empty list is used, so the loop adds none; each parameter is
            // bound under "@" plus its id, the name the builder writes into the SQL.
            foreach (var p in ps ?? new QueryParamList())
                cmd.Parameters.AddWithValue("@" + p.Id, p.ValueAsObject);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) rows.Add(System.Convert.ToString(reader[0]));
            return rows;
        }

        /// <summary>Customers with an order over 100: the names, sorted.</summary>
        public static DbQuery BigOrdersQuery(DbModel m)
        {
            var q = new DbQuery(m);
            q.AddSimpleColumn("Customer.Name", null, SortDirection.Ascending);
            q.Root.Conditions.Add(q.CreateSimpleCondition("Order.Total", "GreaterThan", "100"));
            return q;
        }
    }
}
