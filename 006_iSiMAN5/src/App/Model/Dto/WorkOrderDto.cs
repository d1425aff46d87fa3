/*
 * Wraps a work order entity for editing and binding, copying its fields into notifying properties
 * and back, and resolving its contractor through the owning project's lookup tables. AddWork,
 * RemoveWork and RemoveAllWork share one sequence on a thread-pool task: a database query changes
 * which works belong to the order, then a fresh repository loads the order entity, passes it to
 * UpdateModel, recomputes the net cost from the works still linked, and saves once. UpdateCosts is
 * the shared step that keeps both the entity's and this object's CostNetto equal to the sum of
 * work costs.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.App.Model.Dto
{
   public class WorkOrderDto : BaseModelDto<WorkOrder>
   {
      #region Constructors

      /// <summary>
      /// The base constructor receives the entity; fields and the contractor are copied only when
      /// it is not null, so a null entity leaves every property at its default.
      /// </summary>
      public WorkOrderDto(WorkOrder workOrder, ProjectDto project)
         : base(workOrder)
      {
         if (workOrder != null)
            MapFromModelObject(project);
      }

      #endregion

      #region Primitive Properties

      private RecordStates recordState;

      public RecordStates RecordState
      {
         get { return recordState; }
         set
         {
            if (recordState == value)
               return;

            recordState = value;
            OnPropertyChanged("RecordState");
         }
      }

      private Guid? contractorGuid;

      /// <summary>
      /// MapToModelObject sets the entity's ContractorGuid from ContractorDto after the base copy,
      /// so when saving, the value taken from ContractorDto overrides any other.
      /// </summary>
      public Guid? ContractorGuid
      {
         get { return contractorGuid; }
         set
         {
            if (ContractorGuid == value)
               return;

            contractorGuid = value;
            OnPropertyChanged("ContractorGuid");
         }
      }

      private string number;

      public string Number
      {
         get { return number; }
         set
         {
            if (string.Equals(number, value, StringComparison.Ordinal))
               return;

            number = value;
            OnPropertyChanged("Number");
         }
      }

      private string author;

      public string Author
      {
         get { return author; }
         set
         {
            if (string.Equals(author, value, StringComparison.Ordinal))
               return;

            author = value;
            OnPropertyChanged("Author");
         }
      }

      private DateTime createdDate;

      public DateTime CreatedDate
      {
         get { return createdDate; }
         set
         {
            // DateTime.Equals compares ticks only, so two values with the same ticks but a
            // different Kind count as unchanged and raise no notification.
            if (DateTime.Equals(createdDate, value))
               return;

            createdDate = value;
            OnPropertyChanged("CreatedDate");
         }
      }

      private DateTime? tenderDate;

      public DateTime? TenderDate
      {
         get { return tenderDate; }
         set
         {
            if (TenderDate == value)
               return;

            tenderDate = value;
            OnPropertyChanged("TenderDate");
         }
      }

      private DateTime? doneDate;

      public DateTime? DoneDate
      {
         get { return doneDate; }
         set
         {
            if (DoneDate == value)
               return;

            doneDate = value;
            OnPropertyChanged("DoneDate");
         }
      }

      private string account;

      public string Account
      {
         get { return account; }
         set
         {
            if (string.Equals(account, value, StringComparison.Ordinal))
               return;

            account = value;
            OnPropertyChanged("Account");
         }
      }

      private decimal? costNetto;

      /// <summary>
      /// UpdateCosts overwrites this with the sum of work costs; it sets only this cost, leaving
      /// CostBrutto and CostVat as they were.
      /// </summary>
      public decimal? CostNetto
      {
         get { return costNetto; }
         set
         {
            if (CostNetto == value)
               return;

            costNetto = value;
            OnPropertyChanged("CostNetto");
         }
      }

      private decimal? costBrutto;

      public decimal? CostBrutto
      {
         get { return costBrutto; }
         set
         {
            if (CostBrutto == value)
               return;

            costBrutto = value;
            OnPropertyChanged("CostBrutto");
         }
      }

      private decimal? costVat;

      public decimal? CostVat
      {
         get { return costVat; }
         set
         {
            if (CostVat == value)
               return;

            costVat = value;
            OnPropertyChanged("CostVat");
         }
      }

      private string invoiceNumber;

      public string InvoiceNumber
      {
         get { return invoiceNumber; }
         set
         {
            if (string.Equals(invoiceNumber, value, StringComparison.Ordinal))
               return;

            invoiceNumber = value;
            OnPropertyChanged("InvoiceNumber");
         }
      }

      private DateTime? invoiceDate;

      public DateTime? InvoiceDate
      {
         get { return invoiceDate; }
         set
         {
            if (InvoiceDate == value)
               return;

            invoiceDate = value;
            OnPropertyChanged("InvoiceDate");
         }
      }

      private bool locked;

      public bool Locked
      {
         get { return locked; }
         set
         {
            if (locked == value)
               return;

            locked = value;
            OnPropertyChanged("Locked");
         }
      }

      #endregion

      #region Complex Properties

      private ContractorDto contractorDto;
      public virtual ContractorDto ContractorDto
      {
         get { return contractorDto; }
         set
         {
            if (Equals(contractorDto, value))
               return;

            contractorDto = value;
            OnPropertyChanged("ContractorDto");
         }
      }

      #endregion

      #region Methods

      public override void MapToModelObject()
      {
         base.MapToModelObject();

         // Runs after the base copy so the contractor taken from ContractorDto is what ends up on
         // the entity; with no contractor selected it becomes null.
         ModelObject.ContractorGuid = ContractorDto?.Guid;
      }

      /// <summary>
      /// Sums Cost over all Work rows whose WorkOrderGuid equals this order's Guid, then writes the
      /// total to the order entity loaded through the same repository and to CostNetto. It does not
      /// save; the callers call SaveAsync on the same repository afterwards. Example: linked works
      /// costing 120 and 80 give CostNetto 200.
      /// </summary>
      public async Task UpdateCosts(Data.Repositories.IRepository repo)
      {
         var sum = await repo.GetQueryable<Work>().Where(x => x.WorkOrderGuid == Guid).SumAsync(x => x.Cost);

         var wo = await repo.GetAsync<WorkOrder>(Guid);
         wo.CostNetto = sum;

         CostNetto = sum;
      }

      /// <summary>
      /// Returns the count reported by AddToWorkOrder. The query runs first, so the later cost sum
      /// already includes the added works; cnt is written inside the task and read only after the
      /// task is awaited, so the returned value is final.
      /// </summary>
      public async Task<int> AddWork(System.Collections.Generic.List<Guid> workGuids, IDatabase database)
      {
         var cnt = 0;
         await Task.Run(async () =>
         {
            cnt = database.Queries.AddToWorkOrder(workGuids, Guid);

            using (var repo = database.GetRepository())
            {
               var wo = await repo.GetAsync<WorkOrder>(Guid);
               // UpdateModel receives the entity loaded in this repository before the cost step,
               // and the single SaveAsync below stores whatever both steps leave changed.
               UpdateModel(wo);

               await UpdateCosts(repo);

               // One save commits the entity changes; the repository is disposed when the using
               // block ends.
               await repo.SaveAsync();
            }
         }
         );

         return cnt;
      }

      /// <summary>
      /// Same sequence as AddWork with RemoveFromWorkOrder; the new sum covers only works still
      /// linked, so removing a work costing 80 from the example order above leaves CostNetto 120.
      /// </summary>
      public async Task<int> RemoveWork(System.Collections.Generic.List<Guid> workGuids, IDatabase database)
      {
         var cnt = 0;
         await Task.Run(async () =>
         {
            cnt = database.Queries.RemoveFromWorkOrder(workGuids, Guid);

            using (var repo = database.GetRepository())
            {
               var wo = await repo.GetAsync<WorkOrder>(Guid);
               UpdateModel(wo);

               await UpdateCosts(repo);

               await repo.SaveAsync();
            }
         }
         );

         return cnt;
      }

      /// <summary>
      /// Unlinks every work of this order by Guid alone, then recomputes the cost over whatever
      /// remains in the same way.
      /// </summary>
      public async Task<int> RemoveAllWork(IDatabase database)
      {
         var cnt = 0;
         await Task.Run(async () =>
         {
            cnt = database.Queries.RemoveAllFromWorkOrder(Guid);

            using (var repo = database.GetRepository())
            {
               var wo = await repo.GetAsync<WorkOrder>(Guid);
               UpdateModel(wo);

               await UpdateCosts(repo);

               await repo.SaveAsync();
            }
         }
         );

         return cnt;
      }

      /// <summary>
      /// Called only from the constructor with a non-null entity. It copies the base fields, then
      /// looks up ContractorDto in the project's lookup tables by the entity's ContractorGuid; with
      /// no project, ContractorDto keeps its default null.
      /// </summary>
      private void MapFromModelObject(ProjectDto project)
      {
         MapFromModelObject();

         if (project != null)
            ContractorDto = project.GetLookuptableValue<ContractorDto>(ModelObject.ContractorGuid);
      }

      #endregion
   }
}
