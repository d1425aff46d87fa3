/*
 * Imports the treatments of the field-survey records (T_OSETRENI) with their work orders
 * (T_WO_PRIKAZ) and order jobs (T_WO_PRACE), the counterpart of the tables IsiLiteExport writes,
 * and resolves plant species names to the imported project's code list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CalroNia.Wpf.Data;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;

namespace iSiMAN5.App.ExportImport
{
    public partial class IsiLiteImport : IDisposable
    {
        /// <summary>
        /// Species are matched by trimmed, case-insensitive botanical name. A new species is
        /// enabled for both trees and tree groups; an existing one gains the flag for the kind of
        /// item being imported.
        /// </summary>
        private Guid? GetPlantSpeciesGuid(string taxon, ProjectDto importedProject, IRepository repo, bool treeGroup)
        {
            if (string.IsNullOrWhiteSpace(taxon))
            {
                return null;
            }

            // The match trims and lower-cases both sides, so " Acer Platanoides " finds an entry
            // stored as "acer platanoides". Entries with a null BotanicalName compare as null and
            // never match. If several entries match, the first one in the list wins.
            PlantSpeciesDto item = importedProject.GetLookuptableData<PlantSpeciesDto>().FirstOrDefault(x => x.BotanicalName?.Trim().ToLower() == taxon.Trim().ToLower());
            if (item == null)
            {
                // Both the botanical and the localized name get the trimmed taxon, because the
                // import has no separate localized name to offer.
                PlantSpecies newEntity = new PlantSpecies
                {
                    BotanicalName = taxon.Trim(),
                    LocalizedName = taxon.Trim(),
                    ProjectGuid = importedProject.Guid,
                    ForTree = true,
                    ForTreeGroup = true,
                };
                repo.Insert(newEntity);
                // Adding the DTO to the project's species list lets a later call with the same
                // name find this entry instead of inserting the name a second time during the same
                // import.
                importedProject.GetLookuptableData<PlantSpeciesDto>().Add(new PlantSpeciesDto(newEntity));
                return newEntity.Guid;
            }

            // Only the missing flag for the current kind of item is set. The other flag keeps
            // whatever value it already has, so a species is never taken away from trees or tree
            // groups here.
            if (!treeGroup && !item.ForTree)
            {
                // The model object is attached before it is changed so that the repository tracks
                // the change. The DTO and the model both get the flag so they stay in step.
                repo.Attach(item.ModelObject);
                item.ForTree = true;
                item.ModelObject.ForTree = true;
            }
            else if (treeGroup && !item.ForTreeGroup)
            {
                repo.Attach(item.ModelObject);
                item.ForTreeGroup = true;
                item.ModelObject.ForTreeGroup = true;
            }
            return item.Guid;
        }

        /// <summary>
        /// Reads the treatments of the imported items, the work orders their jobs point to and the
        /// jobs themselves. Treatments of items that were not imported (not in StromMapping) are
        /// skipped, and only orders used by an imported treatment are created.
        /// </summary>
        private async Task ImportTreeWorks(ProjectImportDto projectToImport, ProjectDto importedProject, DateTime timestamp, IProgress<int> progress)
        {
            // Progress runs 0–10 while reading, 20 after the orders, 40 after the treatments,
            // 40–50 while inserting orders and 50–100 while inserting treatments.
            progress.Report(0);
            // Only the treatments are filtered by place. Orders and jobs are read whole and
            // narrowed afterwards through StromMapping and the set of used orders.
            var tOsetreni = _sourceDatabase.Query("SELECT * FROM T_OSETRENI WHERE MESTO_ID = @MESTO_ID",
                new Parameters(new Parameters.Parameter("MESTO_ID", projectToImport.MestoId)));
            var tWoPrikaz = _sourceDatabase.Query("SELECT * FROM T_WO_PRIKAZ");
            var tWoPrace = _sourceDatabase.Query("SELECT * FROM T_WO_PRACE");
            progress.Report(10);

            // The job row of a treatment, keyed by tree and treatment id.
            var jobs = new Dictionary<(int strom, int osetreni), DataRow>();
            // Jobs of trees outside StromMapping are dropped here, so they can neither pull in an
            // order nor attach to a treatment. If two rows share the same tree and treatment pair,
            // the later row replaces the earlier one.
            foreach (DataRow row in tWoPrace.Rows)
            {
                int? strom = row.Field<int?>("STROM_ID");
                int? osetreni = row.Field<int?>("OSETRENI_ID");
                if (strom.HasValue && osetreni.HasValue && projectToImport.StromMapping.ContainsKey(strom.Value))
                {
                    jobs[(strom.Value, osetreni.Value)] = row;
                }
            }

            var works = new List<Work>();
            var workOrders = new List<WorkOrder>();

            using (var repository = _targetDatabase.GetRepository())
            {
                // The record-state filter is switched off for this whole repository scope, which
                // includes the lookup helpers called while building orders and treatments.
                repository.Context.RecordStateFilterEnabled = false;

                // WO_ID values are widened to long for the set; the int woId below converts
                // implicitly when Contains is called.
                var usedOrders = new HashSet<long>(jobs.Values.Where(x => x.Field<int?>("WO_ID").HasValue).Select(x => (long)x.Field<int?>("WO_ID").Value));
                foreach (DataRow row in tWoPrikaz.Rows)
                {
                    int? woId = row.Field<int?>("WO_ID");
                    // An order is skipped if it has no id, if no imported job uses it, or if
                    // WorkOrderMapping already holds it. In the last case the existing entry is
                    // kept, and treatments still link to it through the mapping.
                    if (!woId.HasValue || !usedOrders.Contains(woId.Value) || projectToImport.WorkOrderMapping.ContainsKey(woId.Value))
                    {
                        continue;
                    }

                    // When the order number is missing, the WO_ID text is used instead, so id 57
                    // becomes "57". A missing date falls back to the import timestamp. Locked and
                    // Archived are taken only when the source value is exactly 1; null or any
                    // other value gives false and Active.
                    var workOrder = new WorkOrder
                    {
                        ProjectGuid = importedProject.Guid,
                        Number = row.Field<string>("WORKSORDERNO") ?? woId.Value.ToString(),
                        CreatedDate = row.Field<DateTime?>("DATE") ?? timestamp,
                        ContractorGuid = GetContractorGuid(row.Field<string>("CONTRACTOR"), importedProject, repository),
                        Account = row.Field<string>("ACCOUNT"),
                        CostNetto = row.Field<decimal?>("JOBCOST"),
                        InvoiceNumber = row.Field<string>("INVOICE_NUMBER"),
                        CostBrutto = row.Field<decimal?>("INVOICED_AMOUNT"),
                        InvoiceDate = row.Field<DateTime?>("INVOICE_DATE"),
                        Locked = row.Field<int?>("LOCKED") == 1,
                        RecordState = row.Field<int?>("ARCHIVE") == 1 ? RecordStates.Archived : RecordStates.Active,
                        BrinonorId = row.Field<int?>("EXTERNAL_ID"),
                    };
                    // The order's Guid is set before the order goes into the mapping, because
                    // treatments read it from there to fill WorkOrderGuid.
                    SetGuid(workOrder, row, projectToImport);
                    projectToImport.WorkOrderMapping.Add(woId.Value, workOrder);
                    workOrders.Add(workOrder);
                }
                progress.Report(20);

                foreach (DataRow row in tOsetreni.Rows)
                {
                    int? stromId = row.Field<int?>("STROM_ID");
                    // Treatments of trees that were not imported are dropped, just like their
                    // jobs.
                    if (!stromId.HasValue || !projectToImport.StromMapping.ContainsKey(stromId.Value))
                    {
                        continue;
                    }

                    var item = projectToImport.StromMapping[stromId.Value];
                    // Whether the item is a TreeGroup decides which technology entries the lookup
                    // uses.
                    var work = new Work
                    {
                        InventoryItemGuid = item.Guid,
                        RecordState = GetRecordState(row.Field<string>("SMAZAT"), item.RecordState, true),
                        CreatedDate = row.Field<DateTime?>("OSETRENI_ZADANO") ?? timestamp,
                        TechnologyGuid = GetTechnologyGuid(row.Field<string>("TECHNOLOGIE"), importedProject, repository, item is TreeGroup),
                        PriorityGuid = GetPriorityGuid(row.Field<byte?>("NALEHAVOST"), importedProject, repository),
                        TimeRequirements = row.Field<decimal?>("CASOVA_NAROCNOST"),
                        Quantity = row.Field<decimal?>("MATERIAL"),
                        DoneDate = row.Field<DateTime?>("VYRAZENO_OSETRENI"),
                        Worker = row.Field<string>("WORKER"),
                        Comments = row.Field<string>("OSETRENI_POZNAMKA"),
                        Author = row.Field<string>("AUTHOR"),
                        Acceptor = row.Field<string>("ACCEPTOR"),
                        AcceptanceDate = row.Field<DateTime?>("ACCEPTANCE_DATE"),
                        Repetition = row.Field<int?>("OPAKOVANI"),
                        BrinonorId = row.Field<int?>("EXTERNAL_ID"),
                    };
                    SetGuid(work, row, projectToImport);

                    int? osetreniId = row.Field<int?>("OSETRENI_ID");
                    // A treatment with no matching job keeps a null order, cost and external order
                    // id.
                    if (osetreniId.HasValue && jobs.TryGetValue((stromId.Value, osetreniId.Value), out var job))
                    {
                        int? woId = job.Field<int?>("WO_ID");
                        // If the job names an order that is missing from T_WO_PRIKAZ, the order is
                        // not in the mapping. The treatment then has no order, but it still takes
                        // the job's cost and external id.
                        if (woId.HasValue && projectToImport.WorkOrderMapping.TryGetValue(woId.Value, out var workOrder))
                        {
                            work.WorkOrderGuid = workOrder.Guid;
                        }
                        work.Cost = job.Field<decimal?>("COST");
                        work.BrinonorWoId = job.Field<int?>("EXTERNAL_ID");
                        // The treatment's own completion date wins. The job's DONEDATED only fills
                        // the gap when the treatment has none.
                        work.DoneDate = work.DoneDate ?? job.Field<DateTime?>("DONEDATED");
                    }
                    works.Add(work);
                }
                progress.Report(40);
                // The new orders and treatments are not in this repository; they are written by
                // the bulk inserts below. This save only stores what the lookup helpers inserted
                // or attached, before rows that carry those Guids are written.
                await repository.SaveAsync();
            }

            // Each entry maps a target column to a getter and a column type. Every row gets the
            // import timestamp as LastChange, RecordState goes in as its int value and Locked as 0
            // or 1. The inner progress 0–100 is scaled to 40–50; for example, 35 gives 40 + 3.5 =
            // 43.5, rounded up to 44.
            await _targetDatabase.Queries.InsertData(workOrders, "D_WorkOrder",
                new Dictionary<string, (Func<WorkOrder, object> getValue, Type type)>
                {
                    { "Guid", (x => x.Guid, typeof(Guid)) },
                    { "LastChange", (x => timestamp, typeof(DateTime)) },
                    { "RecordState", (x => (int)x.RecordState, typeof(int)) },
                    { "ProjectGuid", (x => x.ProjectGuid, typeof(Guid)) },
                    { "ContractorGuid", (x => x.ContractorGuid, typeof(Guid)) },
                    { "Number", (x => x.Number, typeof(string)) },
                    { "CreatedDate", (x => x.CreatedDate, typeof(DateTime)) },
                    { "Account", (x => x.Account, typeof(string)) },
                    { "CostNetto", (x => x.CostNetto, typeof(decimal)) },
                    { "CostBrutto", (x => x.CostBrutto, typeof(decimal)) },
                    { "InvoiceNumber", (x => x.InvoiceNumber, typeof(string)) },
                    { "InvoiceDate", (x => x.InvoiceDate, typeof(DateTime)) },
                    { "Locked", (x => x.Locked ? 1 : 0, typeof(int)) },
                    { "BrinonorId", (x => x.BrinonorId, typeof(int)) },
                }, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)Math.Ceiling(40M + 10 * x / 100M))));

            // Treatments are inserted after the orders that their WorkOrderGuid points to. The
            // inner progress is scaled to 50–100; for example, 35 gives 50 + 17.5 = 67.5, reported
            // as 68.
            await _targetDatabase.Queries.InsertData(works, "D_Work",
                new Dictionary<string, (Func<Work, object> getValue, Type type)>
                {
                    { "Guid", (x => x.Guid, typeof(Guid)) },
                    { "LastChange", (x => timestamp, typeof(DateTime)) },
                    { "RecordState", (x => (int)x.RecordState, typeof(int)) },
                    { "InventoryItemGuid", (x => x.InventoryItemGuid, typeof(Guid)) },
                    { "TechnologyGuid", (x => x.TechnologyGuid, typeof(Guid)) },
                    { "PriorityGuid", (x => x.PriorityGuid, typeof(Guid)) },
                    { "WorkOrderGuid", (x => x.WorkOrderGuid, typeof(Guid)) },
                    { "CreatedDate", (x => x.CreatedDate, typeof(DateTime)) },
                    { "DoneDate", (x => x.DoneDate, typeof(DateTime)) },
                    { "AcceptanceDate", (x => x.AcceptanceDate, typeof(DateTime)) },
                    { "Author", (x => x.Author, typeof(string)) },
                    { "Acceptor", (x => x.Acceptor, typeof(string)) },
                    { "Worker", (x => x.Worker, typeof(string)) },
                    { "TimeRequirements", (x => x.TimeRequirements, typeof(decimal)) },
                    { "Quantity", (x => x.Quantity, typeof(decimal)) },
                    { "Cost", (x => x.Cost, typeof(decimal)) },
                    { "Comments", (x => x.Comments, typeof(string)) },
                    { "Repetition", (x => x.Repetition, typeof(int)) },
                    { "BrinonorId", (x => x.BrinonorId, typeof(int)) },
                    { "BrinonorWoId", (x => x.BrinonorWoId, typeof(int)) },
                }, projectToImport.Overwrite, null, new Progress<int>(x => progress.Report((int)Math.Ceiling(50M + 50 * x / 100M))));

            // The final report also covers the case where both lists are empty and the inner
            // progress never reaches its end.
            progress.Report(100);
        }
    }
}
