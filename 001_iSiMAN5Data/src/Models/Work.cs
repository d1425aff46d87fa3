/*
 * Maps one maintenance task on an inventory item to D_Work. It has dates, people, quantity and
 * cost, and optional references to lookup tables. A task can be placed in a WorkOrder through
 * WorkOrderGuid. As an IInventoryItemHistoryMember it always reports EntityType.Work.
 * Configuration makes each lookup a one-way optional link and ties WorkOrder to the inverse
 * WorkOrder.Works collection, so both ends describe a single relationship.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;

namespace iSiMAN5.Data.Models
{
    [Table("D_Work")]
    public class Work : TrackedEntity, IInventoryItemHistoryMember
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_Work";
        public const string DEF_AcceptanceDate = nameof(AcceptanceDate);
        public const string DEF_Acceptor = nameof(Acceptor);
        public const string DEF_Cost = nameof(Cost);
        public const string DEF_DoneDate = nameof(DoneDate);
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_InventoryItemGuid = nameof(InventoryItemGuid);
        public const string DEF_LastChange = nameof(LastChange);
        public const string DEF_WorkOrderGuid = nameof(WorkOrderGuid);

        /// <summary>
        /// Attachments starts empty so files can be added before the task is saved.
        /// </summary>
        public Work()
        {
            Attachments = new HashSet<WorkAttachment>();
        }
        
        #region Not mapped
        
        /// <summary>
        /// Computed and not stored; it is the same for every Work, so history can tell task changes
        /// apart from other entity kinds.
        /// </summary>
        [NotMapped]
        public EntityType EntityType => EntityType.Work;
        #endregion

        #region Database mapping

        /// <summary>
        /// Non-nullable, so every task row must name an inventory item.
        /// </summary>
        public Guid InventoryItemGuid { get; set; }
        public Guid? TechnologyGuid { get; set; }
        public Guid? PriorityGuid { get; set; }
        public Guid? ExecutionGuid { get; set; }
        /// <summary>
        /// Null means the task is in no work order yet; setting it places the task in that order's
        /// Works.
        /// </summary>
        public Guid? WorkOrderGuid { get; set; }
        public Guid? ToolAdviceGuid { get; set; }
        public Guid? AccessGuid { get; set; }
        public Guid? WorkLimitationsGuid { get; set; }
        
        public DateTime CreatedDate { get; set; }
        public DateTime? DoneDate { get; set; }
        public DateTime? PlannedDate { get; set; }
        public DateTime? AcceptanceDate { get; set; }
        
        public string Author { get; set; }
        public string Acceptor { get; set; }
        public string Worker { get; set; }
        
        public decimal? TimeRequirements { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? Cost { get; set; }
        
        public string Account { get; set; }
        public string Comments { get; set; }
        public int? Repetition { get; set; }
        public string GeoTags { get; set; }
        
        public int? BrinonorId { get; set; }
        public int? BrinonorWoId { get; set; }

        public virtual InventoryItem InventoryItem { get; set; }
        public virtual Access Access { get; set; }
        public virtual Execution Execution { get; set; }
        public virtual Priority Priority { get; set; }
        public virtual Technology Technology { get; set; }
        public virtual ToolAdvice ToolAdvice { get; set; }
        public virtual WorkLimitations WorkLimitations { get; set; }
        
        public virtual WorkOrder WorkOrder { get; set; }

        public virtual ICollection<WorkAttachment> Attachments { get; set; }
        #endregion

        internal class Configuration : EntityTypeConfiguration<Work>
        {
            public Configuration()
            {
                // Each attachment must point to a task. With cascade off, a task that still has
                // attachments cannot be deleted in the database until they are removed.
                HasMany(e => e.Attachments)
                    .WithRequired(e => e.Work)
                    .HasForeignKey(e => e.WorkGuid)
                    .WillCascadeOnDelete(false);

                // This and the lookup links below are optional and one-way: a null key leaves the
                // value unset, and the lookup tables hold no collection of tasks.
                HasOptional(e => e.Access)
                    .WithMany()
                    .HasForeignKey(e => e.AccessGuid);

                HasOptional(e => e.Execution)
                    .WithMany()
                    .HasForeignKey(e => e.ExecutionGuid);

                HasOptional(e => e.Priority)
                    .WithMany()
                    .HasForeignKey(e => e.PriorityGuid);

                HasOptional(e => e.Technology)
                    .WithMany()
                    .HasForeignKey(e => e.TechnologyGuid);

                HasOptional(e => e.ToolAdvice)
                    .WithMany()
                    .HasForeignKey(e => e.ToolAdviceGuid);

                HasOptional(e => e.WorkLimitations)
                    .WithMany()
                    .HasForeignKey(e => e.WorkLimitationsGuid);

                // Naming the inverse collection makes this the same relationship WorkOrder.Works
                // uses. With a bare WithMany(), Entity Framework would map Works as a second
                // relationship with its own foreign key.
                HasOptional(e => e.WorkOrder)
                    .WithMany(e => e.Works)
                    .HasForeignKey(e => e.WorkOrderGuid);
            }
        }
    }
}
