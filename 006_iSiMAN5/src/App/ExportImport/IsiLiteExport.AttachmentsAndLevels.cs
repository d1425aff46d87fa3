/*
 * Writes the chosen inventory levels and the attachments of exported trees into the target
 * database. ExportLevels numbers the checked deepest levels as plots and their ancestors as
 * cadastral areas and types, writes all three tables in one transaction, and then records the ids
 * by Guid in shared dictionaries. ExportAttachments relies on a per-tree id tuple built elsewhere
 * from such ids. It copies each matching attachment's data to a uniquely named file and then
 * writes one row per copied file. Its progress runs from 0 to 70 while copying and from 70 to 100
 * while rows are written.
 */
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteExport : IDisposable
    {
        /// <summary>
        /// Only attachments whose inventory item has an entry in tStromData are copied and
        /// exported, and each one takes the ku, typ, plocha and strom ids of that tree.
        /// </summary>
        private async Task ExportAttachments(ProjectDto project, List<InventoryItemAttachment> attachments, string attachmentsPath, Dictionary<InventoryItem, (int ku, int typ, int plocha, int strom)> tStromData, System.Data.Common.DbTransaction transaction, IProgress<int> progress)
        {
            System.IO.Directory.CreateDirectory(attachmentsPath);
            Dictionary<InventoryItemAttachment, (int ku, int typ, int plocha, int strom, int fotka, string zdroj)> tStromFotka = new Dictionary<InventoryItemAttachment, (int ku, int typ, int plocha, int strom, int fotka, string zdroj)>();
            var fotkaId = 0;
            // Progress steps come every intervalCount items. With 200 attachments, intervalCount
            // is 50, 200 / 50 is 4 by integer division, and each step is 70 / 4 = 17.5, so 18, 35,
            // 53 and 70 are reported. With 30 attachments, one step of 70 comes at the thirtieth.
            int intervalCount = System.Math.Min(50, attachments.Count);

            decimal intervalSize = intervalCount == 0 ? 0 : 70M / (attachments.Count / intervalCount);
            decimal nextProgress = 0;
            int prevProgress = 0;

            var progreses = 0;
            foreach (var attachment in attachments)
            {
                if (progress != null)
                {
                    progreses++;
                    if ((progreses % intervalCount) == 0)
                    {
                        nextProgress += intervalSize;
                        int p = (int)System.Math.Ceiling(nextProgress);
                        // Ceiling can give the same whole number twice, so a value is reported
                        // only when it changes.
                        if (prevProgress != p)
                        {
                            progress.Report(p);
                            prevProgress = p;
                        }
                    }
                }

                // Skipped attachments don't advance fotkaId, so photo ids run from 0 with no gaps
                // across exported attachments only.
                if (tStromData.ContainsKey(attachment.InventoryItem))
                {
                    var nova = attachment.InventoryItem.Tag + "-";
                    var fileNameWithExt = attachment.Name + "." + attachment.Extension;
                    // The file name is prefixed with the tree tag and a hyphen unless it already
                    // starts with them, so tag A12, name bark and extension jpg become
                    // A12-bark.jpg.
                    if (!fileNameWithExt.StartsWith(nova))
                        fileNameWithExt = nova + fileNameWithExt;

                    var uniquePath = GetUniqueAttachmentPath(attachmentsPath, fileNameWithExt);
                    _sourceDatabase.Multimedia.ExportData(uniquePath, attachment, project.ModelObject);
                    // The path the data was written to is kept as the ZDROJ value, and
                    // Dictionary.Add throws if the same attachment object appears twice in the
                    // list.
                    tStromFotka.Add(attachment, (tStromData[attachment.InventoryItem].ku, tStromData[attachment.InventoryItem].typ, tStromData[attachment.InventoryItem].plocha, tStromData[attachment.InventoryItem].strom, fotkaId, uniquePath));
                    fotkaId++;
                }
            }

            // Each column entry pairs a column name with a selector over the attachment and an
            // optional number. MESTO_ID is always 0, and the ids come from the tuple stored for
            // that attachment.
            await ExportData(tStromFotka.Keys, transaction, "T_STROM_FOTKA",
                new Dictionary<string, (System.Func<InventoryItemAttachment, object>, int?)>()
                {
                    {"MESTO_ID", (x=> 0, null) },
                    {"KU_ID", ((x) => (tStromFotka[x].ku), null) },
                    {"TYP_ID", ((x) => (tStromFotka[x].typ), null) },
                    {"PLOCHA_ID", ((x) => (tStromFotka[x].plocha), null) },
                    {"STROM_ID", ((x) => (tStromFotka[x].strom), null) },
                    {"FOTKA_ID", ((x) => (tStromFotka[x].fotka), null) },
                    {"SMAZAT", ((x) => GetSmazat(x), null) },
                    {"EXTERNAL_ID", ((x) => x.BrinonorId, null) },
                    {"GUID", ((x) => x.Guid.ToString(), 50) },
                    {"POPIS", ((x) => x.Comments, 100) },
                    {"ZDROJ", ((x) => tStromFotka[x].zdroj, 250) },
                    {"MULTIMEDIA", ((x) => GetMultimediaType(x.DataType), null) }
                },
                "ID", new Progress<int>(
                        x =>
                        {
                            // The inner 0 to 100 progress is mapped onto 70 to 100, following the
                            // copy phase, so an inner 50 reports 70 + 15 = 85.
                            progress?.Report((int)System.Math.Ceiling(70M + 30M * x / 100));
                        }
                    ));
        }

        /// <summary>
        /// Levels at the project's deepest level are plots. With a maximum depth below 3, the
        /// depth-1 level serves as both cadastral area and type.
        /// </summary>
        private async Task ExportLevels(ProjectDto project, IList<LevelDto> checkedLevels)
        {
            var plochaLevelDepth = project.GetMaxLevelDepth();
            // For a maximum depth of 3, plots are at depth 3, types at depth 2 and areas at depth
            // 1. For a maximum depth of 2, types and areas are both at depth 1.
            var typLevelDepth = plochaLevelDepth < 3 ? 1 : 2;
            var kuLevelDepth = 1;
            var kuId = 0;
            var typId = 0;
            var plochaId = 0;
            var kuLevels = new Dictionary<LevelDto, int>();
            var typLevels = new Dictionary<LevelDto, (int ku, int typ)>();
            var plochaLevels = new Dictionary<LevelDto, (int ku, int typ, int plocha)>();
            // Only checked levels at the plot depth start a chain, so checked levels higher up get
            // rows only through a checked plot beneath them.
            foreach (var plochaLevel in checkedLevels.Where(x => x.Depth == plochaLevelDepth).ToList())
            {
                var parentList = plochaLevel.PathToRoot();
                var plochaVal = plochaLevel;
                var typLevel = parentList.Where(x => x.Depth == typLevelDepth).FirstOrDefault();
                var kuLevel = parentList.Where(x => x.Depth == kuLevelDepth).FirstOrDefault();
                // A plot without an ancestor at both the type and area depths is skipped and
                // consumes no id.
                if (plochaVal != null && typLevel != null && kuLevel != null)
                {
                    int ku;
                    // Areas and types get ids from 0 in the order their first plot is met. A type
                    // keeps the area id of that first plot.
                    if (!kuLevels.ContainsKey(kuLevel))
                    {
                        ku = kuId++;

                        kuLevels.Add(kuLevel, ku);
                    }
                    else
                        ku = kuLevels[kuLevel];

                    int typ;
                    if (!typLevels.ContainsKey(typLevel))
                    {
                        typ = typId++;
                        typLevels.Add(typLevel, (ku, typ));
                    }
                    else
                        typ = typLevels[typLevel].typ;

                    // Every accepted plot is a new key, so plot ids are consecutive from 0.
                    var plocha = plochaId++;
                    plochaLevels.Add(plochaLevel, (ku, typ, plocha));
                }
            }

            // All three tables share one transaction. Commit is reached only after all three
            // writes, so an exception in any of them leaves it uncommitted.
            using (var transaction = _targetDatabase.BeginTransaction())
            {
                await ExportData<LevelDto>(kuLevels.Keys, transaction, "T_KU",
                    new Dictionary<string, (Func<LevelDto, object>, int?)>()
                            {
                                { "MESTO_ID", (x=> 0, null) },
                                { "KU", (x=> x.Name, 100) },
                                { "KU_ID", (x=> kuLevels[x], null) },
                                { "POZNAMKA", (x=> x.ModelObject.Comments, null) },
                                { "SMAZAT", (x=> GetSmazat(x.ModelObject), null) },
                                { "EXTERNAL_ID", (x=> x.ModelObject.BrinonorId, null) },
                                { "GUID", (x => x.Guid.ToString(), 50) }
                            }, "ID", null);

                await ExportData<LevelDto>(typLevels.Keys, transaction, "T_TYP",
                            new Dictionary<string, (Func<LevelDto, object>, int?)>()
                            {
                                { "MESTO_ID", (x=> 0, null) },
                                { "KU_ID", (x=> typLevels[x].ku, null) },
                                { "TYP", (x =>  "V", 1)},
                                { "POPIS", (x=> x.Name, 100) },
                                { "TYP_ID", (x=> typLevels[x].typ, null)},
                                { "POZNAMKA", (x=> x.ModelObject.Comments, 255) },
                                { "SMAZAT", (x=> GetSmazat(x.ModelObject), null) },
                                { "EXTERNAL_ID", (x=> x.ModelObject.BrinonorId, null) },
                                { "GUID", (x => x.Guid.ToString(), 50) }
                            }, "ID", null);

                await ExportData<LevelDto>(plochaLevels.Keys, transaction, "T_PLOCHA",
                            new Dictionary<string, (Func<LevelDto, object>, int?)>()
                            {
                                { "MESTO_ID", (x=> 0, null) },
                                { "PLOCHA", (x=> x.Name, 100) },
                                { "KU_ID", (x=> plochaLevels[x].ku, null)},
                                { "TYP_ID", (x=> plochaLevels[x].typ, null)},
                                { "PLOCHA_ID", (x=> plochaLevels[x].plocha, null)},
                                { "POZNAMKA", (x=> x.ModelObject.Comments, null) },
                                { "SMAZAT", (x=> GetSmazat(x.ModelObject), null) },
                                { "EXTERNAL_ID", (x=> x.ModelObject.BrinonorId, null) },
                                { "GUID", (x => x.Guid.ToString(), 50) }
                            }, "ID", null);

                transaction.Commit();
            }

            // The id maps are filled, keyed by level Guid, only after the commit. Dictionary.Add
            // throws if a Guid is already in them, so these dictionaries must not already hold
            // these levels.
            kuLevels.Keys.ForEach(x =>
            {
                _dictKu.Add(x.Guid, kuLevels[x]);
            });

            typLevels.Keys.ForEach(x =>
            {
                _dictTyp.Add(x.Guid, typLevels[x]);
            });

            plochaLevels.Keys.ForEach(x =>
            {
                _dictPlocha.Add(x.Guid, plochaLevels[x]);
            });
        }
    }
}
