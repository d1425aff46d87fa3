/*
 * Registers an SQL function AddMonths(date, months) that shifts a stored date string by whole
 * months.
 */
using System;
using System.Data.SQLite;

namespace iSiMAN5.Data.Databases
{
	public class SQLiteFunctions
	{
        [SQLiteFunction(Name = "AddMonths", Arguments = 2, FuncType = FunctionType.Scalar)]
		public class AddMonths : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] is string str && !string.IsNullOrEmpty(str)
					&& args[1] is long m)
				{
					return DateTime.Parse(str).AddMonths((int)m);
				}

				// Null, empty or non-integer input is returned unchanged.
				return args[0];
			}
		}
	}
}
