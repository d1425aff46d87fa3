/*
 * Finds links between tables that share a field name: it looks at every unordered pair of DbTable
 * entries in the model that has no link yet, reads both field lists through the DbGate, and adds
 * one field-to-field equality link. The link is made on the first field pair whose names match
 * ignoring case, where the first field passes CouldBeALinkingField and the two types pass
 * AreSimilarTypes. Progress is reported to the optional indicator as a percentage from 0 to 100.
 */
using System;
using System.Linq;
using EasyData;

namespace Korzh.EasyQuery.Db
{
    /// <summary>
    /// Automatically links tables which have fields with the same name and similar types.
    /// </summary>
    public class AutoLinker
    {
        private readonly DbModel _model;
        private readonly DbGate _dbGate;

        private static DataTypeList LinkDataTypes;
        private static DataTypeList IntDataTypes;

        public AutoLinker(DbModel model, DbGate dbGate)
        {
            _model = model;
            _dbGate = dbGate;
        }

        public IProgressIndicator ProgressIndicator { get; set; }
        

        /// <summary>
        /// A field can be a link candidate only if its type is in LinkDataTypes and its size is
        /// under 40, so long text columns are never used.
        /// </summary>
        private bool CouldBeALinkingField(DbFieldInfo fld)
        {
            return LinkDataTypes.Contains(fld.FieldType) && fld.Size < 40;
        }

        /// <summary>
        /// Types count as similar when they are equal or when both are in IntDataTypes.
        /// </summary>
        private bool AreSimilarTypes(DataType dt1, DataType dt2)
        {
            return dt1 == dt2 || (IntDataTypes.Contains(dt1) && IntDataTypes.Contains(dt2));
        }

        public void Link()
        {
            // Scales progress to a percentage. The maximum is the number of unordered pairs, so
            // with 4 tables 4 * 3 / 2 gives 6.
            int maxPos = _model.Tables.Count * (_model.Tables.Count - 1) / 2;

            int curPos = 0;

            ProgressIndicator?.SetMinMax(0, 100);
            ProgressIndicator?.SetPosition(0);

            for (int i = 0; i < _model.Tables.Count - 1; i++)
            {
                if (_model.Tables[i] is DbTable tbl1)
                {
                    // The first table's fields are read once and reused for every partner table j.
                    DbFieldInfoList flist1 = _dbGate.GetFields(tbl1.DBName, tbl1.SchemaName, tbl1.Name);

                    for (int j = i + 1; j < _model.Tables.Count; j++)
                    {
                        // The counter advances for every pair visited, including pairs whose
                        // second entry is not a DbTable.
                        curPos++;
                        ProgressIndicator?.SetPosition((int)(((double)curPos / (double)maxPos) * 100));

                        if (_model.Tables[j] is DbTable tbl2)
                        {
                            TableLink link = _model.Links.FindByTables(tbl1, tbl2).FirstOrDefault();
                            // Pairs that already hold a link are left untouched, so running Link
                            // again adds no duplicates.
                            if (link == null)
                            {
                                bool found = false;
                                DbFieldInfoList flist2 = _dbGate.GetFields(tbl2.DBName, tbl2.SchemaName, tbl2.Name);
                                foreach (DbFieldInfo f1 in flist1)
                                {
                                    foreach (DbFieldInfo f2 in flist2)
                                    {
                                        // Only f1 is checked for being a linking field; f2 only
                                        // has to have a similar type.
                                        if (CouldBeALinkingField(f1) && AreSimilarTypes(f1.FieldType, f2.FieldType) &&
                                            f1.Name.CompareToCI(f2.Name) == 0)
                                        {
                                            link = new TableLink
                                            {
                                                Table1 = tbl1,
                                                Table2 = tbl2
                                            };

                                            link.AddCondition(LinkCondType.Simple, f1.Name, f2.Name, "=");
                                            _model.Links.Add(link);

                                            found = true;
                                            // One match is enough: both loops stop, so each pair
                                            // gets at most one link with a single condition.
                                            break;
                                        }
                                    }

                                    if (found)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
