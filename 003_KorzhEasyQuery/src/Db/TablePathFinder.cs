/*
 * Searches the graph of enabled table links breadth-first, one path length at a time. The first
 * length at which any path reaches the destination ends the search. Among those paths, the one
 * with the highest weight wins: a path's weight is the sum of its intermediate tables' weights,
 * plus 100 for each table already in the used list. It returns null when the destination cannot be
 * reached.
 */
using System;

namespace Korzh.EasyQuery.Db
{
    public partial class TablePathFinder
    {
        private TableList _usedTables;

        public TablePathFinder(TableList usedTables)
        {
            this._usedTables = usedTables;
        }

        /// <summary>
        /// Finds the shortest path of linked tables between two tables,
        /// preferring paths that go through already used tables.
        /// </summary>
        public Path FindPath(Table table1, Table table2)
        {
            PathList listSrc = new PathList();
            PathList listNext;

            Table table = table1;
            Table destTable = table2;
            
            // execPath starts empty, so its Count below 2 makes the first finished path the
            // initial choice.
            Path path, execPath = new Path();
            path = new Path();
            path.Add(table);
            
            listSrc.Add(path);
            bool ready = false;
            while (listSrc.Count > 0)
            {
                listNext = new PathList();
                foreach (Path p in listSrc)
                {
                    if (CheckPath(p, destTable, listNext))
                    {
                        p.Add(destTable);
                        ready = true;

                        // Only a strictly higher weight replaces the choice, so on a tie the
                        // earlier path wins.
                        if (execPath.Count<2 || p.Weight > execPath.Weight)
                        {
                            execPath = p;
                        }
                    }
                }

                // Stopping after the first level with a finished path makes length win over
                // weight.
                if (ready)
                {
                    return execPath;
                }
                
                listSrc = listNext;
            }

            return null;
        }

        private void AddTableWithWeight(Path path, Table table)
        {
            path.Add(table);
            path.Weight += table.GetWeight();
            if (_usedTables.Contains(table))
            {
                // Tables already in use add 100, so a path through a used table of weight 1 scores
                // 101 against 1 for an unused one.
                path.Weight += 100;
            }
        }

        private bool CheckPath(Path path, Table destTable, PathList nextStep)
        {
            Table lastTable = path.EndPoint;

            bool result = false;

            foreach (TableLink link in lastTable.Links)
            {
                if (link.IsEnabled)
                {
                    // Links are followed in both directions, whichever side the last table is on.
                    Table table = link.Table1 == lastTable ? link.Table2 : link.Table1;
                    
                    if(table == destTable)
                    {
                        // Once the destination is found, queued paths are cleared, since the
                        // search ends at this level.
                        nextStep.Clear();
                        return true;
                    }
                    
                    // Tables already in the path are skipped, which keeps paths free of cycles.
                    if (path.IndexOf(table) < 0)
                    {
                        Path p = new Path(path);
                        AddTableWithWeight(p, table);
                        nextStep.Add(p);
                    }
                }
            }

            // Always false here; a found destination returns true from inside the loop.
            return result;

        }
    }
}
