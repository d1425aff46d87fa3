/*
 * Copies one project's trees and tree groups, with their related records, from the source
 * repository into a set of fixed-name tables in the target database. The method first reads
 * everything it needs through one source context and holds the per-item child records in
 * dictionaries keyed by item Guid. It then applies the optional filter and makes a single
 * numbering pass that gives each exported item, treatment and work-order job a sequential integer
 * id. Those ids are kept in dictionaries that the column lambdas read later, so the numbering pass
 * must finish before any table is written. Every table is then written inside one target
 * transaction, in a fixed order, through a generic ExportData overload that maps column names to
 * value accessors with optional maximum lengths, and each table moves overall progress through its
 * own band of 0 to 100.
 */
using FastReport;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using log4net;
using Mapsui.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;


namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteExport : IDisposable
    {
        /// <summary>
        /// Runs the export end to end and reports progress as whole percentages from 0 to 100,
        /// where 100 is reported just before the commit. It throws when the project no longer
        /// exists in the source database. The filter arguments are optional: when both are null,
        /// every tree and tree group on the mapped levels is exported.
        /// </summary>
        private async Task ExportData(ProjectDto projectDto,
            CoordinateSystem coordinateSystem, global::iSiMAN5.App.Model.Filter filter, Dictionary<string, List<Guid>> filterData, bool exportAttachments, string attachmentsPath, IProgress<int> progress)
        {
            // Reports 0 before any database work so that a progress display starts from a known
            // value.
            progress.Report(0);

            // The source repository stays open until the end, including while the tables are
            // written. The column lambdas read entities and navigations from its context, and the
            // attachment query also runs inside the transaction block.
            using (IRepository repo = _sourceDatabase.GetRepository())
            {
                    // The export only reads from the source, so automatic change detection is
                    // turned off to spare the context from scanning the many entities it loads.
                    repo.Context.AutoDetectChangesEnabled = false;
                    // With this switched off, queries that need only Active rows filter
                    // on RecordState themselves, as the UDF, pathogen and attachment queries below
                    // do.
                    repo.Context.RecordStateFilterEnabled = false;
                    // Only the levels that are keys of _dictPlocha are exported, which guarantees
                    // that the later _dictPlocha[item.LevelGuid] lookup finds every loaded item.
                    var levels = _dictPlocha.Keys.ToList();
                    // Loads the project together with the related lookup data named in the Include
                    // calls in one query. Those entities are then already in the context when the
                    // trees' lookup navigations, such as AgeClass or TreeSite, are read.
                    Project project = await repo.GetQueryable<Project>().Where(x => x.Guid == projectDto.Guid).Include(x => x.SurfaceSealing).Include(x => x.Contractor).Include(x => x.Codominants).Include(x => x.AgeClass).Include(x => x.Longevity).Include(x => x.TreeSite).Include(x => x.Priority).Include(x => x.TotalResult).Include(x => x.Deadwood).Include(x => x.Compaction).Include(x => x.PathogenLocation).FirstOrDefaultAsync();
                    // A missing project stops the export before any transaction is opened, so
                    // nothing is written to the target.
                    if (project == null)
                    {
                        throw new global::iSiMAN5.App.Exceptions.ISiManException(LocalizationHelper.GetLocalized("Messages.ProjectNotFound"));
                    }
                    // From here on, progress rises in small fixed steps while the source data
                    // loads, and 30 is reached when the numbering pass ends.
                    progress.Report(2);

                    // These project-wide lists are loaded into the context without keeping the
                    // results. This lets navigations such as PlantSpecies, Technology and the
                    // pathogen references resolve from tracked entities during the export.
                    await repo.GetQueryable<PlantSpecies>().Where(x => x.ProjectGuid == projectDto.Guid).LoadAsync();
                    await repo.GetQueryable<Technology>().Where(x => x.ProjectGuid == projectDto.Guid).LoadAsync();
                    await repo.GetQueryable<Pathogen>().Where(x => x.ProjectGuid == projectDto.Guid).LoadAsync();
                    progress.Report(4);

                    // This stays an unexecuted query. Each later Contains(...) call embeds it as a
                    // subquery, so every child-table query is limited to items of this project on
                    // the mapped levels.
                    var inventoryItemGuids = repo.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == projectDto.Guid && levels.Contains(x.LevelGuid)).Select(x => x.Guid);
                    // User-defined field rows are limited to Active ones before they
                    // are grouped by item.
                    List<InventoryItemUdfData> listUdfData = await repo.GetQueryable<InventoryItemUdfData>().Where(x => inventoryItemGuids.Contains(x.InventoryItemGuid) && (x.RecordState == RecordStates.Active)).ToListAsync();
                    // The declared type shows the rows grouped into one list per inventory item
                    // Guid. GetUdfValue receives this dictionary and looks up the item's values
                    // there.
                    Dictionary<Guid, List<InventoryItemUdfData>> udfData = listUdfData.ToDictionary(x => x.InventoryItemGuid);
                    progress.Report(6);

                    // Treatments are grouped by item Guid so that the numbering pass can number an
                    // item's treatments right after the item itself.
                    List<Work> listWorks = await repo.GetQueryable<Work>().Where(x => inventoryItemGuids.Contains(x.InventoryItemGuid)).ToListAsync();
                    Dictionary<Guid, List<Work>> works = listWorks.ToDictionary(x => x.InventoryItemGuid);
                    progress.Report(8);

                    // Only Active pathogen records are kept. GetPathogen later picks
                    // from them by location for the T_NEMECKA columns.
                    List<TreePathogen> listPathogens = await repo.GetQueryable<TreePathogen>().Where(x => inventoryItemGuids.Contains(x.InventoryItemGuid) && (x.RecordState == RecordStates.Active)).ToListAsync();
                    Dictionary<Guid, List<TreePathogen>> pathogens = listPathogens.ToDictionary(x => x.InventoryItemGuid);
                    progress.Report(10);

                    // The group species are keyed by the owning group's Guid and become
                    // T_STROM_SKUPINA rows.
                    List<InventoryItemGroupSpecies> listGroupSpecies = await repo.GetQueryable<InventoryItemGroupSpecies>().Where(x => inventoryItemGuids.Contains(x.InventoryItemGuid)).ToListAsync();
                    Dictionary<Guid, List<InventoryItemGroupSpecies>> groupSpecies = listGroupSpecies.ToDictionary(x => x.InventoryItemGuid);
                    progress.Report(12);

                    // Every work order of the project is loaded, whether or not any exported
                    // treatment points to it. Each one therefore gets a WO_ID and a T_WO_PRIKAZ
                    // row.
                    List<WorkOrder> workOrders = await repo.GetQueryable<WorkOrder>().Where(x => x.ProjectGuid == projectDto.Guid).ToListAsync();
                    progress.Report(14);

                    // Trees and tree groups are loaded as separate lists because they are written
                    // with different column maps, although both end up in T_STROM.
                    List<Tree> trees = await repo.GetQueryable<Tree>().Where(x => inventoryItemGuids.Contains(x.Guid)).ToListAsync();
                    progress.Report(18);

                    List<TreeGroup> treeGroups = await repo.GetQueryable<TreeGroup>().Where(x => inventoryItemGuids.Contains(x.Guid)).ToListAsync();
                    progress.Report(22);

                    // The filter is evaluated only when some filter input was given. When it
                    // returns null, the lists stay unfiltered.
                    if (filter != null || filterData != null)
                    {
                        // Returns the Guids of the inventory items that pass the filter within
                        // these levels. Items outside this list are dropped from both lists.
                        List<Guid> inventoryItemFilteredGuids = await DataExport.GetExportFilterInventoryItemGuids(_sourceDatabase, projectDto, levels, filter, filterData);
                        if (inventoryItemFilteredGuids != null)
                        {
                            // Removing the filtered-out items here, before numbering, means that
                            // their treatments, species, geometry and work jobs are never
                            // numbered. As a result, those child records are not exported either.
                            trees.RemoveAll(x => !inventoryItemFilteredGuids.Contains(x.Guid));
                            treeGroups.RemoveAll(x => !inventoryItemFilteredGuids.Contains(x.Guid));
                        }
                    }

                    // The order of this list fixes the STROM_ID values: all trees first, in query
                    // order, then all tree groups. For example, with 3 trees and 2 groups, the
                    // trees get 0, 1 and 2 and the groups get 3 and 4.
                    List<InventoryItem> inventoryItems = new List<InventoryItem>(trees);
                    inventoryItems.AddRange(treeGroups);

                    // Maps each exported item to its level's ku, typ and plocha values and to its
                    // STROM_ID. This tuple forms the compound key columns that the item's rows and
                    // the attachments carry.
                    Dictionary<InventoryItem, (int ku, int typ, int plocha, int strom)> tStromData = new Dictionary<InventoryItem, (int ku, int typ, int plocha, int strom)>();
                    // Each group species row gets the same key tuple as its owning group, so
                    // T_STROM_SKUPINA rows point back to that group's STROM_ID.
                    Dictionary<InventoryItemGroupSpecies, (int ku, int typ, int plocha, int strom)> tStromSkupina = new Dictionary<InventoryItemGroupSpecies, (int ku, int typ, int plocha, int strom)>();
                    // Holds only groups that have a stored outline, mapped to their STROM_ID.
                    // These become the G_STROM_SKUPINA rows.
                    Dictionary<TreeGroup, int> gStromSkupina = new Dictionary<TreeGroup, int>();
                    // The last element is the running OSETRENI_ID, which is numbered across all
                    // items rather than per item.
                    Dictionary<Work, (int ku, int typ, int plocha, int strom, int osetreni)> tOsetreni = new Dictionary<Work, (int ku, int typ, int plocha, int strom, int osetreni)>();
                    // Holds each work order's WO_ID and the next job number to hand out. The job
                    // number starts at 1 and is raised each time a treatment is attached to the
                    // order.
                    Dictionary<WorkOrder, (int woId, int jobno)> tWoPrikaz = new Dictionary<WorkOrder, (int woId, int jobno)>();
                    // Holds only treatments that belong to a work order, with the tree, treatment,
                    // work-order and job numbers that a T_WO_PRACE row needs.
                    Dictionary<Work, (int stromId, int osetreniId, int woId, int jobno)> tWoPrace = new Dictionary<Work, (int stromId, int osetreniId, int woId, int jobno)>();

                    // Work orders are numbered from 0 in load order before any treatment is
                    // processed, so that treatments can look up their order's WO_ID.
                    int idWO = 0;
                    foreach (WorkOrder wo in workOrders)
                    {
                        tWoPrikaz.Add(wo, (idWO, 1));
                        idWO++;
                    }

                    // Both counters start at 0 and only ever increase. STROM_ID and OSETRENI_ID
                    // are therefore unique within one export.
                    int idStrom = 0;
                    int idOsetreni = 0;
                    foreach (InventoryItem item in inventoryItems)
                    {
                        // The value tuple's Item1, Item2 and Item3 are used as the ku, typ and
                        // plocha key parts of every row this item produces.
                        var levelData = _dictPlocha[item.LevelGuid];

                        int ku = levelData.Item1;
                        int typ = levelData.Item2;
                        int plocha = levelData.Item3;
                        tStromData.Add(item, (ku, typ, plocha, idStrom));

                        // Only tree groups carry species lists and outlines. Trees skip straight
                        // to their treatments.
                        if (item is TreeGroup group)
                        {
                            // A group with no species rows simply produces no T_STROM_SKUPINA
                            // rows.
                            if (groupSpecies.ContainsKey(group.Guid))
                            {
                                foreach (var groupItem in groupSpecies[group.Guid])
                                {
                                    tStromSkupina.Add(groupItem, (ku, typ, plocha, idStrom));
                                }
                            }

                            // A group whose outline is null or empty produces no geometry row. Its
                            // GPS columns in T_STROM also stay null.
                            if (!string.IsNullOrEmpty(group.GroupGeometry))
                            {
                                gStromSkupina.Add(group, idStrom);
                            }
                        }

                        // An item without treatments skips this block, and OSETRENI_ID does not
                        // advance for it.
                        if (works.ContainsKey(item.Guid))
                        {
                            foreach (var osetreni in works[item.Guid])
                            {
                                tOsetreni.Add(osetreni, (ku, typ, plocha, idStrom, idOsetreni));
                                // WorkOrder is used as a dictionary key. The lookup therefore
                                // depends on the navigation pointing to one of the work-order
                                // instances loaded above, and an order outside that list throws
                                // KeyNotFoundException.
                                if (osetreni.WorkOrder != null)
                                {
                                    // Job numbers are handed out in traversal order. For example,
                                    // if an order's first two treatments are met in that order,
                                    // they get JOBNO 1 and 2, and the stored counter becomes 3.
                                    int order = tWoPrikaz[osetreni.WorkOrder].jobno;
                                    tWoPrikaz[osetreni.WorkOrder] = (tWoPrikaz[osetreni.WorkOrder].woId, order + 1);
                                    tWoPrace.Add(osetreni, (idStrom, idOsetreni, tWoPrikaz[osetreni.WorkOrder].woId, order));
                                }
                                // Every treatment gets an OSETRENI_ID, whether or not it belongs
                                // to a work order.
                                idOsetreni++;
                            }
                        }

                        // STROM_ID advances once per item, after its treatments. Each item's
                        // treatments therefore share that item's STROM_ID.
                        idStrom++;
                    }

                    // Numbering is complete. From here on, the column lambdas only read the
                    // dictionaries built above.
                    progress.Report(30);

                    // All tables and attachments are written in this one transaction, so a failure
                    // at any step leaves the export uncommitted.
                    using (var transaction = _targetDatabase.BeginTransaction())
                    {
                            // TREES
                            int idT = 0;
                            // Trees go to T_STROM with an explicit ID taken from the captured
                            // counter idT. Passing null as the key-column argument matches that
                            // explicit ID. The lookup-code columns go through ConvertValue with
                            // the table and column name, and RFID pads the tag to six digits, so
                            // "123" becomes "000123".
                            await ExportData(trees, transaction, "T_STROM", new Dictionary<string, (Func<Tree, object> func, int? len)>
                            {
                                { "ID", (x=> idT++, null)},
                                { "MESTO_ID", ( x=>0, null)},
                                { "KU_ID", ( x=> tStromData[x].ku, null)},
                                { "TYP_ID", ( x=> tStromData[x].typ, null)},
                                { "PLOCHA_ID", ( x=> tStromData[x].plocha, null)},
                                { "STROM_ID", ( x=> tStromData[x].strom, null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", ( x=> x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "CISLO", ( x=> x.Number, null)},
                                { "RFID", ( x=> x.Tag?.PadLeft(6, '0'), 18)},
                                { "GPS_A", ( x=> x.GpsLatitude.ToInvariantString(), 50)},
                                { "GPS_B", ( x=> x.GpsLongitude.ToInvariantString(), 50)},
                                { "TAXON", ( x=> x.PlantSpecies?.BotanicalName, 255)},
                                { "VYSKA", ( x=> x.Height, null)},
                                { "VYSKA_KORUNY", (x =>  x.CrownBase, null)},
                                { "PRUMER1", (x =>  StemCircumference ? x.StemDiam1.DiameterToCircumference() : x.StemDiam1, null)},
                                { "PRUMER2", (x =>  StemCircumference ? x.StemDiam2.DiameterToCircumference() : x.StemDiam2, null)},
                                { "PRUMER3", (x =>  StemCircumference ? x.StemDiam3.DiameterToCircumference() : x.StemDiam3, null)},
                                { "PRUMET_KORUNY", (x =>  x.CrownDiam, null)},
                                { "FYZIOLOGICKE_STARI", ( x=> ConvertValue<byte?>(x.AgeClass?.Code, null, "T_STROM", "FYZIOLOGICKE_STARI"), null)},
                                { "PERSPEKTIVA", ( x=> x.Longevity?.Code, 1)},
                                { "VITALITA", (x =>  x.Vitality, null)},
                                { "SUCHE_VYHONY", ( x=> x.Deadwood, null)},
                                { "DEFEKTY_VETVENI", ( x=> x.Codominants, null)},
                                { "ZDRAVOTNI_STAV", (x =>  x.DamageDegree, null)},
                                { "ZHUTNENI", ( x=> ConvertValue<byte?>(x.Compaction?.Code, null,"T_STROM", "ZHUTNENI"), null)},
                                { "ASFALT", ( x=> ConvertValue<byte?>(x.SurfaceSealing?.Code, null, "T_STROM", "ASFALT"), null)},
                                { "KORENOVA_MISA", ( x=> ConvertValue<byte?>(x.TreeSite?.Code, null, "T_STROM", "KORENOVA_MISA"), null)},
                                { "SADOVNICKA_HODNOTA", (x =>  x.TotalResult, null)},
                                { "HODNOCENO", (x =>  x.InspectionDate, null)},
                                { "POZNAMKA", (x =>  x.Comments, null)},
                                { "BEZP_STAV", (x =>  x.Cabling, null)},
                                { "INSPECTOR", (x =>  x.Inspector, 255)},
                                { "UDF_T_1", (x =>  GetUdfValue("t1", x, udfData), 100)},
                                { "UDF_T_2", (x =>  GetUdfValue("t2", x, udfData), 100)},
                                { "UDF_T_3", (x =>  GetUdfValue("t3", x, udfData), 100)},
                                { "UDF_T_4", (x =>  GetUdfValue("t4", x, udfData), 100)},
                                { "UDF_T_5", (x =>  GetUdfValue("t5", x, udfData), 100)},
                                { "UDF_T_6", (x =>  GetUdfValue("t6", x, udfData), 100)},
                                { "UDF_N_1", (x =>  GetUdfValue("n1", x, udfData), null)},
                                { "UDF_N_2", (x =>  GetUdfValue("n2", x, udfData), null)},
                                { "UDF_N_3", (x =>  GetUdfValue("n3", x, udfData), null)},
                                { "UDF_N_4", (x =>  GetUdfValue("n4", x, udfData), null)},
                                { "UDF_N_5", (x =>  GetUdfValue("n5", x, udfData), null)},
                                { "UDF_N_6", (x =>  GetUdfValue("n6", x, udfData), null)},
                            }, null, new Progress<int>(x =>
                            {
                                // Maps this table's own 0 to 100 progress onto the overall band
                                // from 30 to 50, rounding up. For example, a child value of 33
                                // gives 30 + 6.6 = 36.6, which is reported as 37.
                                progress.Report((int)Math.Ceiling(30 + (20 * x / 100m)));
                            }));

                            // Writes a second row per tree with the same key columns, holding the
                            // damage assessment for the crown, crown base, stem and roots. Each
                            // PO_ column is "X" only when its flag is true, and null when the flag
                            // is false or missing.
                            await ExportData(trees, transaction, "T_NEMECKA", new Dictionary<string, (Func<Tree, object> func, int? len)>
                            {
                                { "MESTO_ID", ( x=>0, null)},
                                { "KU_ID", ( x=> tStromData[x].ku, null)},
                                { "TYP_ID", ( x=> tStromData[x].typ, null)},
                                { "PLOCHA_ID", ( x=> tStromData[x].plocha, null)},
                                { "STROM_ID", ( x=> tStromData[x].strom, null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", ( x=> x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "SV_RANY_PO_REZU", (x =>  x.CrownWounds, null)},
                                { "SV_POSKOZENI_KURY", (x =>  x.CrownBarkDamage, null)},
                                { "SV_OTEVRENE_DUTINY", (x =>  x.CrownDecay, null)},
                                { "SV_TRHLINY", (x =>  x.CrownCracks, null)},
                                { "SV_RUSTOVE_DEFICITY", (x =>  x.CrownGrowthDeficits, null)},
                                { "SV_SKUDCI", ( x=> GetPathogen(PathogenLocation.ImportLocations.Crown, x, pathogens), 100)},
                                { "KV_RANY_PO_REZU", (x =>  x.CrownbaseWounds, null)},
                                { "KV_POSKOZENI_KURY", (x =>  x.CrownbaseBarkDamage, null)},
                                { "KV_OTEVRENE_DUTINY", (x =>  x.CrownbaseDecay, null)},
                                { "KV_TRHLINY", (x =>  x.CrownbaseCracks, null)},
                                { "KV_RUSTOVE_DEFICITY", (x =>  x.CrownbaseGrowthDeficits, null)},
                                { "KV_SKUDCI", ( x=> GetPathogen(PathogenLocation.ImportLocations.CrownBase, x, pathogens), 100)},
                                { "KMEN_RANY_PO_REZU", (x =>  x.StemWounds, null)},
                                { "KMEN_POSKOZENI_KURY", (x =>  x.StemBarkDamage, null)},
                                { "KMEN_OTEVRENE_DUTINY", (x =>  x.StemDecay, null)},
                                { "KMEN_TRHLINY", (x =>  x.StemCracks, null)},
                                { "KMEN_RUSTOVE_DEFICITY", (x =>  x.StemGrowthDeficits, null)},
                                { "KMEN_SKUDCI", ( x=> GetPathogen(PathogenLocation.ImportLocations.Stem, x, pathogens), 100)},
                                { "BK_RANY_PO_REZU", (x =>  x.RootWounds, null)},
                                { "BK_POSKOZENI_KURY", (x =>  x.RootBarkDamage, null)},
                                { "BK_OTEVRENE_DUTINY", (x =>  x.RootDecay, null)},
                                { "BK_TRHLINY", (x =>  x.RootCracks, null)},
                                { "BK_RUSTOVE_DEFICITY", (x =>  x.RootGrowthDeficits, null)},
                                { "BK_SKUDCI", ( x=> GetPathogen(PathogenLocation.ImportLocations.Roots, x, pathogens), 100)},
                                { "STAT_VYZN_SYMPTOMY", (x =>  x.ReducedStability, null)},
                                { "PO_OLISTENI", (x=> x.DamageFoliage.HasValue && x.DamageFoliage.Value ? (object)"X": null, null)},
                                { "PO_JEMNE_VETVE", (x=> x.DamageTwigs.HasValue && x.DamageTwigs.Value ? (object)"X": null, null)},
                                { "PO_SILNE_VETVE", (x=> x.DamageBranches.HasValue && x.DamageBranches.Value ? (object)"X": null, null)},
                                { "PO_KOSTERNI_VETVE", (x=> x.DamageScaffolds.HasValue && x.DamageScaffolds.Value ? (object)"X": null, null)},
                            }, "ID", new Progress<int>(x =>
                            {
                                // Maps the table's progress onto the overall band from 50 to 60.
                                progress.Report((int)Math.Ceiling(50 + (10 * x / 100m)));
                            }));

                            // Reports 60 explicitly so the value is exact before the tree groups
                            // start, whatever rounding the tree tables produced.
                            progress.Report(60);
                            //TREE GROUPS
                            var groupTaxon = LocalizationHelper.GetLocalized("Group").ToUpper();
                            // Tree groups go to the same T_STROM table. Because idT is shared with
                            // the tree map, the group IDs continue after the tree rows instead of
                            // starting again at zero. SKUPINA is set to "X", and TAXON holds the
                            // localized upper-case word for a group.
                            await ExportData(treeGroups, transaction, "T_STROM", new Dictionary<string, (Func<TreeGroup, object> func, int? len)>
                            {
                                { "ID", (x=>idT++, null)},
                                { "MESTO_ID", ( x=>0, null)},
                                { "KU_ID", (x =>  tStromData[x].ku, null)},
                                { "TYP_ID", (x =>  tStromData[x].typ, null)},
                                { "PLOCHA_ID", (x =>  tStromData[x].plocha, null)},
                                { "STROM_ID", (x =>  tStromData[x].strom, null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", (x =>  x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "CISLO", ( x=> x.Number, null)},
                                { "RFID", ( x=> x.Tag?.PadLeft(6, '0'), 18)},
                                { "SKUPINA", ( x=> "X", null)},
                                { "GPS_A", ( x=>
                                {
                                    // A group's position is derived from its outline, and a group
                                    // without one gets no GPS_A.
                                    if (!string.IsNullOrEmpty(x.GroupGeometry))
                                    {
                                        // The outline is stored as a string that ToByteArray turns
                                        // into well-known-binary bytes, which are then parsed into
                                        // a geometry.
                                        Geometry geom = Geometry.GeomFromWKB(x.GroupGeometry.ToByteArray());

                                        if (geom is Polygon polygon)
                                        {
                                            // The label point is computed on the polygon after it
                                            // is projected from EPSG:4326 to EPSG:3857. The result
                                            // is then projected back to EPSG:4326, so the stored
                                            // value is in the same degrees as the trees' GPS
                                            // values.
                                            var transformPolygon = Program.Transformation.Transform<Polygon>(CoordinateSystem.WGS84, CoordinateSystem.SPHERICAL_MERCATOR, polygon);
                                            Point point = transformPolygon.GetPolyLabelPoint();
                                            // GPS_A takes the Y coordinate of the point in
                                            // EPSG:4326, matching the trees, where GPS_A holds the
                                            // latitude.
                                            return Program.Transformation.Transform<Point>(CoordinateSystem.SPHERICAL_MERCATOR, CoordinateSystem.WGS84, point).Y.ToInvariantString();
                                        }
                                    }
                                    // Outlines that parse to anything other than a polygon also
                                    // yield null.
                                    return null;
                                }, 50)},
                                { "GPS_B", (x=>
                                {
                                    // Repeats the same parse and projection for GPS_B, because
                                    // each column's lambda is evaluated on its own.
                                    if (!string.IsNullOrEmpty(x.GroupGeometry))
                                    {
                                        Geometry geom = Geometry.GeomFromWKB(x.GroupGeometry.ToByteArray());

                                        if (geom is Polygon polygon)
                                        {
                                            var transformPolygon = Program.Transformation.Transform<Polygon>(CoordinateSystem.WGS84, CoordinateSystem.SPHERICAL_MERCATOR, polygon);
                                            Point point = transformPolygon.GetPolyLabelPoint();
                                            // GPS_B takes the X coordinate of the point, matching
                                            // the trees' longitude column.
                                            return Program.Transformation.Transform<Point>(CoordinateSystem.SPHERICAL_MERCATOR, CoordinateSystem.WGS84, point).X.ToInvariantString();
                                        }
                                    }
                                    return null;
                                }, 50)},
                                { "TAXON", ( x=> groupTaxon, null)},
                                { "VYSKA", ( x=> x.Height, null)},
                                { "SADOVNICKA_HODNOTA", (x =>  x.TotalResult, null)},
                                { "HODNOCENO", (x =>  x.InspectionDate, null)},
                                { "POZNAMKA", (x =>  x.Comments, null)},
                                { "PLOCHA_SKUPINY", (x =>  x.GroupCanopyCoverage, null)},
                                { "INSPECTOR", (x =>  x.Inspector, 255)},
                                { "UDF_T_1", (x =>  GetUdfValue("t1", x, udfData), 100)},
                                { "UDF_T_2", (x =>  GetUdfValue("t2", x, udfData), 100)},
                                { "UDF_T_3", (x =>  GetUdfValue("t3", x, udfData), 100)},
                                { "UDF_T_4", (x =>  GetUdfValue("t4", x, udfData), 100)},
                                { "UDF_T_5", (x =>  GetUdfValue("t5", x, udfData), 100)},
                                { "UDF_T_6", (x =>  GetUdfValue("t6", x, udfData), 100)},
                                { "UDF_N_1", (x =>  GetUdfValue("n1", x, udfData), null)},
                                { "UDF_N_2", (x =>  GetUdfValue("n2", x, udfData), null)},
                                { "UDF_N_3", (x =>  GetUdfValue("n3", x, udfData), null)},
                                { "UDF_N_4", (x =>  GetUdfValue("n4", x, udfData), null)},
                                { "UDF_N_5", (x =>  GetUdfValue("n5", x, udfData), null)},
                                { "UDF_N_6", (x =>  GetUdfValue("n6", x, udfData), null)},
                            }, null, new Progress<int>(x =>
                            {
                                // Maps the group table's progress onto the overall band from 60 to
                                // 64.
                                progress.Report((int)Math.Ceiling(60 + (4 * x / 100m)));
                            }));

                            //TREE GROUP MANY SPECIES
                            await ExportData(tStromSkupina.Keys, transaction, "T_STROM_SKUPINA", new Dictionary<string, (Func<InventoryItemGroupSpecies, object> func, int? len)>
                            {
                                { "MESTO_ID", ( x=>0, null)},
                                { "KU_ID", (x =>  tStromSkupina[x].ku, null)},
                                { "TYP_ID", (x =>  tStromSkupina[x].typ, null)},
                                { "PLOCHA_ID", (x =>  tStromSkupina[x].plocha, null)},
                                { "STROM_ID", (x =>  tStromSkupina[x].strom, null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", (x =>  x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "TAXON", ( x=> x.PlantSpecies.BotanicalName, 255)},
                                { "POCET", ( x=> x.Count, null)},
                            }, "ID", new Progress<int>(x =>
                            {
                                // Maps the species table's progress onto the overall band from 64
                                // to 68.
                                progress.Report((int)Math.Ceiling(64 + (4 * x / 100m)));
                            }));

                            //TREE GROUP GEOMETRY
                            await ExportData(gStromSkupina.Keys, transaction, "G_STROM_SKUPINA", new Dictionary<string, (Func<TreeGroup, object> func, int? len)>
                            {
                                { "MESTO_ID", ( x=>0, null)},
                                { "STROM_ID", (x =>  gStromSkupina[x], null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", (x =>  x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "_COLOR", ( x=> 2, null)},
                                { "_SYMBOL", ( x=> 0, null)},
                                { "_SELECT", ( x=> 0, null)},
                                { "OGIS_C", ( x=>
                                {
                                    // This guard repeats the one used when gStromSkupina was
                                    // filled. Only groups with an outline are written here.
                                    if (!string.IsNullOrEmpty(x.GroupGeometry))
                                    {
                                        // The outline is parsed from the same well-known-binary
                                        // string as the GPS columns.
                                        Geometry geom = Geometry.GeomFromWKB(x.GroupGeometry.ToByteArray());
                                        if (geom is Polygon polygon)
                                        {
                                            // Unlike the GPS columns, the geometry is stored in
                                            // the export's target coordinate system, projected
                                            // from EPSG:4326 to coordinateSystem.EpsgCode.
                                            var transformedPolygon = Program.Transformation.Transform<Polygon>(CoordinateSystem.WGS84, coordinateSystem.EpsgCode, polygon);
                                            // The projected polygon is written as a hexadecimal
                                            // string of its well-known-binary form.
                                            return transformedPolygon.AsBinary().ToHexString();
                                        }
                                    }
                                    // A non-polygon outline leaves OGIS_C null, although the row
                                    // is still written.
                                    return null;
                                }
                                , null)},
                            }, "ID", new Progress<int>(x =>
                            {
                                // Maps the geometry table's progress onto the overall band from 68
                                // to 70.
                                progress.Report((int)Math.Ceiling(68 + (2 * x / 100m)));
                            }));
                            // Reports 70 exactly before the treatments start.
                            progress.Report(70);
                            
                            // Writes one row per numbered treatment, keyed by its item's ku, typ,
                            // plocha and STROM_ID plus its own OSETRENI_ID. REALIZOVAL comes from
                            // the work order's contractor and is null when the treatment has no
                            // order.
                            await ExportData(tOsetreni.Keys, transaction, "T_OSETRENI", new Dictionary<string, (Func<Work, object> func, int? len)>
                            {
                                { "MESTO_ID", ( x=>0, null)},
                                { "KU_ID", (x =>  tOsetreni[x].ku, null)},
                                { "TYP_ID", (x =>  tOsetreni[x].typ, null)},
                                { "PLOCHA_ID", (x =>  tOsetreni[x].plocha, null)},
                                { "STROM_ID", (x =>  tOsetreni[x].strom, null)},
                                { "OSETRENI_ID", (x =>  tOsetreni[x].osetreni, null)},
                                { "SMAZAT", ( x =>  GetSmazat(x), null)},
                                { "EXTERNAL_ID", (x =>  x.BrinonorId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "OSETRENI_ZADANO", (x =>  x.CreatedDate, null)},
                                { "TECHNOLOGIE", ( x=> x.Technology?.Code, 10)},
                                { "NALEHAVOST", ( x=> ConvertValue<byte?>(x.Priority?.Code, null, "T_OSETRENI", "NALEHAVOST"), null)},
                                { "CASOVA_NAROCNOST", (x =>  x.TimeRequirements, null)},
                                { "MATERIAL", (x =>  x.Quantity, null)},
                                { "VYRAZENO_OSETRENI", (x =>  x.DoneDate, null)},
                                { "WORKER", (x =>  x.Worker, 255)},
                                { "OSETRENI_POZNAMKA", (x =>  x.Comments, null)},
                                { "REALIZOVAL", ( x=> x.WorkOrder?.Contractor?.CnCode, 8)},
                                { "AUTHOR", (x =>  x.Author, 255)},
                                { "ACCEPTOR", (x =>  x.Acceptor, 255)},
                                { "ACCEPTANCE_DATE", (x =>  x.AcceptanceDate, 255)},
                                { "OPAKOVANI", (x =>  x.Repetition, null)}
                            }, "ID", new Progress<int>(x =>
                            {
                                // Maps the treatment table's progress onto the overall band from
                                // 70 to 80.
                                progress.Report((int)Math.Ceiling(70 + (10 * x / 100m)));
                            }));
                            // Reports 80 exactly before the work-order tables start.
                            progress.Report(80);

                            // Writes every loaded work order with its WO_ID. Archived orders are
                            // flagged through ARCHIVE, and locked ones through LOCKED. No progress
                            // reporter is passed, so progress jumps straight from 80 to 82.
                            await ExportData(tWoPrikaz.Keys, transaction, "T_WO_PRIKAZ", new Dictionary<string, (Func<WorkOrder, object> func, int? len)>
                                {
                                    { "WO_ID", ( x=>tWoPrikaz[x].woId, null)},
                                    { "EXTERNAL_ID", (x =>  x.BrinonorId, null)},
                                    { "GUID", ( x=> x.Guid.ToString(), 50)},
                                    { "WORKSORDERNO", ( x=> x.Number, 50)},
                                    { "DATE", (x =>  x.CreatedDate, null)},
                                    { "CONTRACTOR", ( x=> x.Contractor?.CnCode, 8)},
                                    { "ACCOUNT", (x =>  x.Account, 50)},
                                    { "JOBCOST", (x =>  x.CostNetto, null)},
                                    { "INVOICE_NUMBER", (x=> x.InvoiceNumber, 50) },
                                    { "INVOICED_AMOUNT", (x => x.CostBrutto,null) },
                                    { "INVOICE_DATE", (x=> x.InvoiceDate ,null) },
                                    { "ARCHIVE", (x=> x.RecordState == RecordStates.Archived ? 1 : 0,null) },
                                    { "LOCKED", (x=> x.Locked ? 1 : 0,null) },
                                }, null, null);

                            // The work-order table gives no progress of its own, so this explicit
                            // step is the only sign that it has finished.
                            progress.Report(82);

                            // Writes one job row per treatment that belongs to a work order.
                            // WO_ID, OSETRENI_ID and STROM_ID link the row to T_WO_PRIKAZ,
                            // T_OSETRENI and T_STROM, and EXTERNAL_ID here comes from
                            // BrinonorWoId.
                            await ExportData(tWoPrace.Keys, transaction, "T_WO_PRACE", new Dictionary<string, (Func<Work, object> func, int? len)>
                            {
                                { "WO_ID", (x =>  tWoPrace[x].woId, null)},
                                { "JOBNO", ( x=> tWoPrace[x].jobno, null)},
                                { "EXTERNAL_ID", (x =>  x.BrinonorWoId, null)},
                                { "GUID", ( x=> x.Guid.ToString(), 50)},
                                { "OSETRENI_ID", (x =>  tWoPrace[x].osetreniId, null)},
                                { "STROM_ID", (x =>  tWoPrace[x].stromId, null)},
                                { "DONEDATED", (x =>  x.DoneDate, null)},
                                { "COST", (x =>  x.Cost, null)}
                            }, null, null);

                            // When attachments are skipped, progress jumps from 85 straight to
                            // 100.
                            progress.Report(85);

                            // Attachments are optional and are loaded only at this point, inside
                            // the open transaction, so they are written atomically with the rows.
                            if (exportAttachments)
                            {
                                // The attachments are limited to Active records of the
                                // items selected by the level query.
                                List<InventoryItemAttachment> listAttachments = await repo.GetQueryable<InventoryItemAttachment>().Where(x => (x.RecordState == RecordStates.Active) && inventoryItemGuids.Contains(x.InventoryItemGuid)).ToListAsync();

                                // Passes tStromData so that ExportAttachments can give each
                                // attachment the key values of its item.
                                await ExportAttachments(projectDto, listAttachments, attachmentsPath, tStromData, transaction, new Progress<int>(x =>
                                {
                                    // Maps the attachment progress onto the final band from 85 to
                                    // 100.
                                    progress.Report((int)Math.Ceiling(85 + (15 * x / 100m)));
                                }));
                            }

                            // Reports 100 before the commit, so a slow commit can run while the
                            // display already shows 100.
                            progress.Report(100);

                            // Commit is reached only after every table and the attachments are
                            // written. An exception at any step skips it, leaving the transaction
                            // uncommitted when the using block disposes it.
                            transaction.Commit();
                    }
            }
        }
    }
}
