/*
 * Holds the outcome of running one user-built query: the success and cancel flags, the result
 * DataTable, the EasyQuery DbQuery with its QueryDto, and the generated SQL with its parameter
 * values, all set once in the constructor.
 */
using Korzh.EasyQuery.Db;
using System.Collections.Generic;
using System.Data;

namespace iSiMAN5.App.Model.Queries
{
	public class QueryResult
	{	
		public QueryResult(bool success, bool canceled, DataTable data, DbQuery dbQuery, QueryDto queryDto, string sql, List<(string, object)> parameterValues)
		{
			this.Data = data;
			Success = success;
			Canceled = canceled;
			DbQuery = dbQuery;
			QueryDto = queryDto;
			Sql = sql;
			ParameterValues = parameterValues;
		}

		public bool Success { get; private set; }
		public bool Canceled { get; private set; }
		public DbQuery DbQuery { get; private set; }
		public QueryDto QueryDto { get; private set; }
		public DataTable Data { get; private set; }
		public string Sql { get; private set; }
		/// <summary>
		/// The caller's list is stored as the same reference, not copied.
		/// </summary>
		public List<(string, object)> ParameterValues { get; private set; }		
	}
}
