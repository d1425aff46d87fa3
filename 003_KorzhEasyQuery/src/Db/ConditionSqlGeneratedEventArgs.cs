/*
 * Carries a condition and its generated SQL to ConditionSqlGenerated handlers. The SQL text can be
 * replaced by a handler, while the condition is fixed at construction.
 */
using System;

namespace Korzh.EasyQuery.Db
{
    public class ConditionSqlGeneratedEventArgs: EventArgs
    {
        public Condition Condition { get; private set; }

        public string SQL { get; set; }

        public ConditionSqlGeneratedEventArgs(Condition cond, string sql)
        {
            Condition = cond;
            SQL = sql;
        }
    }
}
