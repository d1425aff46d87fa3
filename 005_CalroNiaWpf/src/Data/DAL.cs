/*
 * Wraps one ADO.NET provider, chosen by its invariant name, behind query, scalar, non-query,
 * stored-procedure, adapter and reader calls. It also produces per-engine SQL pieces such as
 * parameter markers, identifier quotes, IIF and the current-time expression. GetCommand turns a
 * composite-format string plus a Parameters set into provider-specific markers and DbParameter
 * objects. The query-style methods share one long-lived connection guarded by a lock: each reopens
 * it when closed and closes it afterwards only when CloseConnection is set. GetAdapter and
 * GetReader instead run on fresh connections from the Connection property. Static helpers create a
 * SQL Server Compact file and copy rows between two instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using CalroNia.Wpf.Extensions;

namespace CalroNia.Wpf.Data
{
	public class DAL : IDisposable, ICloneable
	{
		/// <summary>
		/// Factory for the chosen provider; every connection, command, parameter, adapter and
		/// command builder is made from it.
		/// </summary>
		private readonly DbProviderFactory _factory;
		/// <summary>
		/// Shared connection used by the locked query methods and disposed by Dispose; it is a
		/// different object from the ones the Connection property hands out.
		/// </summary>
		private readonly DbConnection _connection;
		/// <summary>
		/// Serializes use of _connection so that one call's open check, execution and optional
		/// close are never interleaved with another call's.
		/// </summary>
		private readonly object lockConn = new object();

		/// <summary>
		/// GetFactory throws if the provider name is not registered. The shared connection is left
		/// open after construction.
		/// </summary>
		public DAL(string connectionString, string providerName)
		{
			ConnectionString = connectionString;
			ProviderName = providerName;

			_factory = DbProviderFactories.GetFactory(providerName);
			_connection = Connection;
			_connection.Open();
		}

		/// <summary>
		/// Always uses SQL Server Compact. Opening and closing once makes a bad connection string
		/// fail here, and the first query reopens the connection.
		/// </summary>
		public DAL(string connectionString)
		{
			ConnectionString = connectionString;
			ProviderName = "System.Data.SqlServerCe";

			_factory = new SqlCeProviderFactory();
			_connection = Connection;
			_connection.Open();
			_connection.Close();
		}

		/// <summary>
		/// The parameter name always gets the prefix from ParameterFullname, even for OleDb and
		/// Odbc where the SQL text uses "?". A null value is sent as DBNull.Value.
		/// </summary>
		private DbParameter GetParameter(string parameterName, object value)
		{
			var objParam = _factory.CreateParameter();
			objParam.ParameterName = ParameterFullname(parameterName);

			if (value == null)
			{
				objParam.Value = DBNull.Value;
			}
			else if (value.GetType() == typeof(DateTime) && IsOleDb)
			{
				// For OleDb a DateTime is sent as text joined from the current culture's short
				// date and long time strings, with DbType still set to DateTime.
				objParam.DbType = DbType.DateTime;
				objParam.Value = ((DateTime)value).ToShortDateString() + " " + ((DateTime)value).ToLongTimeString();
			}
			else
			{
				objParam.Value = value;
			}
			return objParam;
		}

		private DbCommand GetCommand(string commandText, Parameters parameters)
		{
			var cmd = _factory.CreateCommand();
			if (parameters != null)
			{
				var paramNames = new string[parameters.Collection.Keys.Count];
				int i = 0;
				foreach (string paramName in parameters.Collection.Keys)
				{
					paramNames[i] = ParameterPlaceholder(paramName);
					cmd.Parameters.Add(GetParameter(paramName, parameters.Collection[paramName]));
					i++;
				}
				// string.Format throws FormatException if the text uses an index greater than or
				// equal to the number of parameters.
				cmd.CommandText = string.Format(commandText, paramNames);
			}
			else
			{
				cmd.CommandText = commandText;
			}
			return cmd;
		}

		/// <summary>
		/// Marker written into the SQL text. OleDb and Odbc get a positional "?", so their values
		/// bind in the order the parameters were added to the command. Unknown providers fall back
		/// to "@".
		/// </summary>
		private string ParameterPlaceholder(string paramName)
		{
			switch (ProviderName)
			{
				case "System.Data.SqlServerCe":
				case "System.Data.SqlServerCe.3.5":
				case "System.Data.SqlClient":
					return "@" + paramName;
				case "System.Data.Odbc":
				case "System.Data.OleDb":
					return "?";
				case "System.Data.OracleClient":
				case "Oracle.DataAccess.Client":
					return ":" + paramName;
				default:
					return "@" + paramName;
			}
		}

		/// <summary>
		/// Name given to the DbParameter object itself; it differs from the SQL marker only for
		/// OleDb and Odbc.
		/// </summary>
		private string ParameterFullname(string paramName)
		{
			switch (ProviderName)
			{
				case "System.Data.SqlServerCe":
				case "System.Data.SqlServerCe.3.5":
				case "System.Data.SqlClient":
				case "System.Data.Odbc":
				case "System.Data.OleDb":
					return "@" + paramName;
				case "System.Data.OracleClient":
				case "Oracle.DataAccess.Client":
					return ":" + paramName;
				default:
					return "@" + paramName;
			}
		}

		/// <summary>
		/// Starts on the shared connection, which DbConnection requires to be open at that moment.
		/// </summary>
		public DbTransaction BeginTransaction()
		{
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				return _connection.BeginTransaction();
			}
		}

		public DataTable Query(string commandText)
		{
			return Query(commandText, null, null);
		}

		public DataTable Query(string commandText, DbTransaction transaction)
		{
			return Query(commandText, null, transaction);
		}

		public DataTable Query(string commandText, Parameters parameters)
		{
			return Query(commandText, parameters, null);
		}

		/// <summary>
		/// CommandBehavior.KeyInfo makes the loaded table carry key and column metadata. A
		/// transaction, when given, is attached to a command on the shared connection.
		/// </summary>
		public DataTable Query(string commandText, Parameters parameters, DbTransaction transaction)
		{
			DbDataReader dbReader = null;
			DbCommand cmd = GetCommand(commandText, parameters);
			cmd.Connection = _connection;
			if (transaction != null)
			{
				cmd.Transaction = transaction;
			}

			DebugLog?.Invoke(cmd.CommandText);
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				dbReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);

				var reader = new DataTable();
				// An exception raised by Load closes the data reader and is passed on to the caller.
				try
				{
					reader.Load(dbReader);
				}
				catch (Exception) { dbReader.Dispose(); throw; }

				// With CloseConnection false the connection stays open between calls.
				if (CloseConnection && _connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				return reader;
			}
		}

		public object QueryScalar(string commandText)
		{
			return QueryScalar(commandText, null, null);
		}

		public object QueryScalar(string commandText, DbTransaction transaction)
		{
			return QueryScalar(commandText, null, transaction);
		}

		public object QueryScalar(string commandText, Parameters parameters)
		{
			return QueryScalar(commandText, parameters, null);
		}

		/// <summary>
		/// Returns whatever ExecuteScalar yields, the first column of the first row.
		/// </summary>
		public object QueryScalar(string commandText, Parameters parameters, DbTransaction transaction)
		{
			object scalar;
			DbCommand cmd = GetCommand(commandText, parameters);
			cmd.Connection = _connection;
			if (transaction != null)
			{
				cmd.Transaction = transaction;
			}

			DebugLog?.Invoke(cmd.CommandText);
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				scalar = cmd.ExecuteScalar();

				if (CloseConnection && _connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				return scalar;
			}
		}

		public int QueryNoResult(string commandText)
		{
			return QueryNoResult(commandText, null, null);
		}

		public int QueryNoResult(string commandText, DbTransaction transaction)
		{
			return QueryNoResult(commandText, null, transaction);
		}

		public int QueryNoResult(string commandText, Parameters parameters)
		{
			return QueryNoResult(commandText, parameters, null);
		}

		/// <summary>
		/// Returns the row count reported by ExecuteNonQuery.
		/// </summary>
		public int QueryNoResult(string commandText, Parameters parameters, DbTransaction transaction)
		{
			int result;

			DbCommand cmd = GetCommand(commandText, parameters);
			cmd.Connection = _connection;
			if (transaction != null)
			{
				cmd.Transaction = transaction;
			}

			DebugLog?.Invoke(cmd.CommandText);
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				result = cmd.ExecuteNonQuery();

				if (CloseConnection && _connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				return result;
			}
		}

		public DataTable QueryProcedure(string procedureName)
		{
			return QueryProcedure(procedureName, null);
		}

		/// <summary>
		/// The name still passes through GetCommand's string.Format, which leaves a name without
		/// braces unchanged.
		/// </summary>
		public DataTable QueryProcedure(string procedureName, Parameters parameters)
		{
			DbDataReader dbReader = null;
			DataTable reader;
			DbCommand cmd = GetCommand(procedureName, parameters);
			cmd.Connection = _connection;
			cmd.CommandType = CommandType.StoredProcedure;

			DebugLog?.Invoke(cmd.CommandText);
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				dbReader = cmd.ExecuteReader();
				reader = new DataTable();
				try
				{
					reader.Load(dbReader);
				}
				catch (Exception) { dbReader.Dispose(); throw; }
				if (CloseConnection && _connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				return reader;
			}
		}

		/// <summary>
		/// Returns column metadata, one row per column, from a query that matches no rows.
		/// tableName is inserted into the SQL as given.
		/// </summary>
		public DataTable GetSchema(string tableName)
		{
			DataTable data;
			DbCommand cmd = GetCommand("SELECT * FROM " + tableName + " WHERE 1=2", null);
			cmd.Connection = _connection;

			DebugLog?.Invoke(cmd.CommandText);
			lock (lockConn)
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				using (var schemaReader = cmd.ExecuteReader(CommandBehavior.KeyInfo))
				{
					data = schemaReader.GetSchemaTable();
				}
				if (CloseConnection && _connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				return data;
			}
		}

		/// <summary>
		/// Returns the number of deleted rows.
		/// </summary>
		public int ClearTable(string tableName)
		{
			return QueryNoResult("DELETE FROM " + tableName);
		}

		/// <summary>
		/// Every branch returns a table whose NAME column holds the table names.
		/// </summary>
		public DataTable GetAllTables()
		{
			string sql;
			if (IsOracle)
			{
				sql = "SELECT TABLE_NAME as NAME FROM USER_TABLES ORDER BY NAME";
			}
			else
			{				
				if(IsOleDb)
				{
					// In the OleDb "Tables" schema collection the fourth restriction is the table
					// type, so only user tables are listed.
					var restrictions = new string[4];
					restrictions[3] = "Table";
					DataTable tables;
					lock (lockConn)
					{
						if (_connection.State != ConnectionState.Open)
						{
							_connection.Open();
						}
						tables = _connection.GetSchema("Tables", restrictions);
						if (CloseConnection && _connection.State == ConnectionState.Open)
						{
							_connection.Close();
						}
					}
					// Renamed so that callers read NAME, as with the SQL branches.
					tables.Columns["TABLE_NAME"].ColumnName = "NAME";
					return tables;
				}
				sql = "SELECT TABLE_NAME as NAME FROM INFORMATION_SCHEMA.Tables ORDER BY NAME";
			}
			return Query(sql);
		}

		/// <summary>
		/// SQL Server Compact and OleDb get an empty table with no columns.
		/// </summary>
		public DataTable GetAllViews()
		{
			if (IsMSSQLCE || IsOleDb)
			{
				return new DataTable();
			}
			string sql;
			if (IsOracle)
			{
				sql = "SELECT VIEW_NAME as NAME FROM USER_VIEWS ORDER BY NAME";
			}
			else
			{
				sql = "SELECT TABLE_NAME as NAME FROM INFORMATION_SCHEMA.Views ORDER BY NAME";
			}
			return Query(sql);
		}

		/// <summary>
		/// Existence is probed by running a one-row SELECT. Any exception, whatever its cause, is
		/// reported as false.
		/// </summary>
		public bool HasTable(string tableName)
		{
			try
			{
				if (IsOracle)
				{
					QueryNoResult("SELECT * FROM " + tableName + " WHERE ROWNUM=1");
				}
				else if (IsOleDb)
				{
					QueryNoResult("SELECT TOP 1 * FROM " + tableName);
				}
				else
				{
					QueryNoResult("SELECT TOP(1) * FROM " + tableName);
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true for an empty array and stops at the first missing table.
		/// </summary>
		public bool HasTables(string[] tables)
		{
			foreach (string table in tables)
			{
				if (!HasTable(table))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same WHERE 1=2 trick as GetSchema, but through Query, so the result has the
		/// table's columns and no rows.
		/// </summary>
		public DataTable GetEmptyTable(string tableName)
		{
			return Query("SELECT * FROM " + tableName + " WHERE 1=2");
		}

		public DbDataAdapter GetAdapter(string selectCommand)
		{
			return GetAdapter(selectCommand, null, null);
		}

		public DbDataAdapter GetAdapter(string selectCommand, Parameters parameters)
		{
			return GetAdapter(selectCommand, parameters, null);
		}

		/// <summary>
		/// The attached command builder lets Update generate insert, update and delete commands
		/// from the select. The adapter runs on the transaction's connection or on a new one from
		/// Connection, never on the shared _connection. AddWithKey makes Fill copy primary keys
		/// into the table.
		/// </summary>
		public DbDataAdapter GetAdapter(string selectCommand, Parameters parameters, DbTransaction transaction)
		{
			DbDataAdapter adapter = _factory.CreateDataAdapter();
			DbCommandBuilder commandBuilder = _factory.CreateCommandBuilder();

			DbCommand selCommand = GetCommand(selectCommand, parameters);

			DebugLog?.Invoke(selCommand.CommandText);

			if (transaction != null)
			{
				selCommand.Connection = transaction.Connection;
			}
			else
			{
				selCommand.Connection = Connection;
			}

			adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
			commandBuilder.DataAdapter = adapter;
			adapter.SelectCommand = selCommand;
			if (transaction != null)
			{
				adapter.SelectCommand.Transaction = transaction;
			}

			// finally return the adapter
			return adapter;
		}

		public DbDataReader GetReader(string selectCommand)
		{
			return GetReader(selectCommand, null);
		}

		/// <summary>
		/// The reader runs on its own connection, opened here, rather than on the shared one.
		/// </summary>
		public DbDataReader GetReader(string selectCommand, Parameters parameters)
		{
			DbDataReader reader = null;

			DbCommand selCommand = GetCommand(selectCommand, parameters);
			selCommand.Connection = Connection;

			DebugLog?.Invoke(selCommand.CommandText);

			try
			{
				selCommand.Connection.Open();
				reader = selCommand.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.CloseConnection);
				lock (lockConn)
				{
					if (CloseConnection && _connection.State == ConnectionState.Open)
					{
						_connection.Close();
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return reader;
		}

		/// <summary>
		/// {0} becomes the marker for the "value" parameter, so the value is bound while the table
		/// and column names are inserted as text.
		/// </summary>
		public int Count(string table, string column, object value)
		{
			var parameters = new Parameters("value", value);
			return Convert.ToInt32(QueryScalar("SELECT count(*) FROM " + table
				+ " WHERE " + column + " = {0}", parameters));
		}

		/// <summary>
		/// Any failure, such as a missing table, yields 0.
		/// </summary>
		public int Count(string table)
		{
			try
			{
				return Convert.ToInt32(QueryScalar("SELECT count(*) FROM " + table));
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Any failure gives -1. On an empty table MAX returns NULL, and Convert.ToInt64 throws on
		/// DBNull, so that case also gives -1.
		/// </summary>
		public long Max(string table, string column)
		{
			try { return Convert.ToInt64(QueryScalar("SELECT MAX(" + column + ") FROM " + table)); }
			catch (Exception) { return -1; }
		}

		/// <summary>
		/// where is appended as raw SQL; the same -1 rules apply.
		/// </summary>
		public long Max(string table, string column, string where)
		{
			try { return Convert.ToInt64(QueryScalar("SELECT MAX(" + column + ") FROM " + table + " WHERE " + @where)); }
			catch (Exception) { return -1; }
		}

		/// <summary>
		/// Builds a conditional from SQL fragments. Example: If("a&gt;1", "'x'", "'y'") gives
		/// "IIF(a&gt;1, 'x', 'y')", or "(CASE WHEN a&gt;1 THEN 'x' ELSE 'y' END)" on Oracle.
		/// </summary>
		public string If(string c, string t, string f)
		{
			switch (ProviderName)
			{
				case "System.Data.SqlServerCe":
				case "System.Data.SqlServerCe.3.5":
				case "System.Data.SqlClient":
				case "System.Data.Odbc":
				case "System.Data.OleDb":
					return "IIF(" + c + ", " + t + ", " + f + ")";
				case "System.Data.OracleClient":
				case "Oracle.DataAccess.Client":
					return "(CASE WHEN " + c + " THEN " + t + " ELSE " + f + " END)";
				default:
					return "IIF(" + c + ", " + t + ", " + f + ")";
			}
		}

		/// <summary>
		/// SQL expression for the current time: SYSDATE on Oracle, NOW() otherwise.
		/// </summary>
		public string Now()
		{
			switch (ProviderName)
			{
				case "System.Data.SqlServerCe":
				case "System.Data.SqlServerCe.3.5":
				case "System.Data.SqlClient":
				case "System.Data.Odbc":
				case "System.Data.OleDb":
					return "NOW()";
				case "System.Data.OracleClient":
				case "Oracle.DataAccess.Client":
					return "SYSDATE";
				default:
					return "NOW()";
			}
		}

		/// <summary>
		/// Drops trailing characters until the UTF-8 byte count fits MaxIdentifierLength. A
		/// 35-letter ASCII name on Oracle is cut to 30 characters; a two-byte character counts as
		/// 2.
		/// </summary>
		public string IdentifierLengthCheck(string identifier)
		{
			while (Encoding.UTF8.GetByteCount(identifier) > MaxIdentifierLength)
			{
				identifier = identifier.Remove(identifier.Length - 1);
			}
			return identifier;
		}

		public bool IsOracle
		{
			get
			{
				return ProviderName == "System.Data.OracleClient" || ProviderName == "Oracle.DataAccess.Client";
			}
		}

		public bool IsOleDb
		{
			get
			{
				return ProviderName == "System.Data.OleDb";
			}
		}

		public bool IsMSSQLCE
		{
			get
			{
				return ProviderName == "System.Data.SqlServerCe" || ProviderName == "System.Data.SqlServerCe.3.5";
			}
		}

		/// <summary>
		/// Opening identifier quote: a double quote on Oracle, a backtick on OleDb, otherwise a
		/// square bracket, matched by ColumnQuotesEnd.
		/// </summary>
		public string ColumnQuotesStart
		{
			get
			{
				return IsOracle ? "\"" : (IsOleDb ? "`" : "[");
			}
		}

		public string ColumnQuotesEnd
		{
			get
			{
				return IsOracle ? "\"" : (IsOleDb ? "`" : "]");
			}
		}

		public string ConnectionString { get; }

		/// <summary>
		/// Each read creates a new, unopened connection from ConnectionString; whoever takes it
		/// owns it.
		/// </summary>
		public DbConnection Connection
		{
			get
			{
				var connection = _factory.CreateConnection();
				connection.ConnectionString = ConnectionString;
				return connection;
			}
		}

		public string ProviderName { get; }

		public Action<string> DebugLog { get; set; }

		/// <summary>
		/// When true, the shared connection is closed after each locked call. The default, false,
		/// keeps it open.
		/// </summary>
		public bool CloseConnection { get; set; }

		/// <summary>
		/// Reads "USER ID" from the connection string, whose keys DbConnectionStringBuilder
		/// compares case-insensitively, and returns null when the key is absent; GetPassword and
		/// GetDataSource work the same way.
		/// </summary>
		public string GetUserId
		{
			get
			{
				var connectionStringBuilder = new DbConnectionStringBuilder();
				connectionStringBuilder.ConnectionString = ConnectionString;

				if (connectionStringBuilder.ContainsKey("USER ID"))
				{
					return connectionStringBuilder["USER ID"].ToString();
				}
				return null;
			}
		}

		public string GetPassword
		{
			get
			{
				var connectionStringBuilder = new DbConnectionStringBuilder();
				connectionStringBuilder.ConnectionString = ConnectionString;

				if (connectionStringBuilder.ContainsKey("PASSWORD"))
				{
					return connectionStringBuilder["PASSWORD"].ToString();
				}
				return null;
			}
		}

		public string GetDataSource
		{
			get
			{
				var connectionStringBuilder = new DbConnectionStringBuilder();
				connectionStringBuilder.ConnectionString = ConnectionString;

				if (connectionStringBuilder.ContainsKey("DATA SOURCE"))
				{
					return connectionStringBuilder["DATA SOURCE"].ToString();
				}
				return null;
			}
		}

		/// <summary>
		/// Byte limit applied by IdentifierLengthCheck.
		/// </summary>
		public int MaxIdentifierLength
		{
			get
			{
				return IsOracle ? 30 : 128;
			}
		}

		/// <summary>
		/// Any file already at path is deleted first, so the result is always a new, empty
		/// database. The DAL constructor then opens and closes it once.
		/// </summary>
		public static DAL CreateMSSQLCeDB(string path)
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			string connStr = "Data Source=\"" + path + "\";";
			using (var engine = new SqlCeEngine(connStr))
			{
				engine.CreateDatabase();
			}
			return new DAL(connStr);
		}

		/// <summary>
		/// Rows from srcSql are appended to the table filled from destSql, and the adapter inserts
		/// them. Only columns whose names exist on both sides are copied, each converted to the
		/// destination column's type. Rows filled from destSql stay unchanged, so Update inserts
		/// only the new ones. Returns the number of source rows.
		/// </summary>
		public static int CopyData(DAL src, string srcSql, DAL dest, string destSql)
		{
			var srcTable = src.Query(srcSql);
			DbDataAdapter adapter = dest.GetAdapter(destSql);
			var destTable = new DataTable();
			adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
			adapter.Fill(destTable);

			var commonColumns = new List<string>();
			foreach (DataColumn column in srcTable.Columns)
			{
				if (destTable.Columns.Contains(column.ColumnName))
				{
					commonColumns.Add(column.ColumnName);
				}
			}

			int i = 0;
			foreach (DataRow srcRow in srcTable.Rows)
			{
				DataRow destRow = destTable.NewRow();
				foreach (string name in commonColumns)
				{
					// Destination columns absent from the source keep a new row's defaults.
					destRow[name] = srcRow[name].Convert(destTable.Columns[name].DataType);
				}
				destTable.Rows.Add(destRow);
				i++;
			}
			adapter.Update(destTable);
			return i;
		}

		/// <summary>
		/// Disposes only the shared connection; adapters, readers and connections taken from
		/// Connection belong to the caller.
		/// </summary>
		public void Dispose()
		{
			_connection?.Dispose();
		}

		/// <summary>
		/// The clone gets its own connection, left open by the two-argument constructor, and the
		/// same DebugLog; CloseConnection starts at false.
		/// </summary>
		public object Clone()
		{
			return new DAL(ConnectionString, ProviderName) { DebugLog = DebugLog };
		}
	}
}
