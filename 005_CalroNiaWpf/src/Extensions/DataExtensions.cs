/*
 * Replaces every null parameter value on a command with DBNull.Value, so callers can set plain
 * nulls and have them sent as database nulls.
 */
using System.Data;
using System.Data.Common;

namespace CalroNia.Wpf.Extensions
{
	public static class DataExtensions
	{
		/// <summary>
		/// Converts all null values in Parameters to DBNull.Value.
		/// This is a limitation of EF Core which doesn't convert them automatically.
		/// https://github.com/aspnet/EntityFrameworkCore/issues/9839
		/// </summary>
		/// <param name="command"></param>
		public static void ParametersNullToDbNull(this IDbCommand command)
		{
			// The foreach casts each parameter to DbParameter; values that are already DBNull or
			// non-null are left as they are.
			foreach (DbParameter parameter in command.Parameters)
			{
				if (parameter.Value == null)
					parameter.Value = System.DBNull.Value;
			}
		}
	}
}
