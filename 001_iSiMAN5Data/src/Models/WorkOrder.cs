/*
 * Maps a work order to the D_WorkOrder table: a numbered order that belongs to a project, may name
 * a contractor, and carries cost, invoice and lock fields. It groups many Work rows and owns its
 * attachments. The constructor seeds empty collections so callers can add to them at once. Clone
 * copies the order's own values into a new object, and the nested Configuration declares its links
 * for Entity Framework.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_WorkOrder")]
    public class WorkOrder : TrackedEntity
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_WorkOrder";
        public const string DEF_CostNetto = nameof(CostNetto);
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_LastChange = nameof(LastChange);
        public const string DEF_ProjectGuid = nameof(ProjectGuid);

        /// <summary>
        /// Starts both collections empty rather than null, so a new order can take works and
        /// attachments before it is saved.
        /// </summary>
        public WorkOrder()
        {
            Works = new HashSet<Work>();
            Attachments = new HashSet<WorkOrderAttachment>();
        }

        #region Database mapping

        public Guid ProjectGuid { get; set; }
        public Guid? ContractorGuid { get; set; }

        [Required]
        public string Number { get; set; }
        public string Author { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? TenderDate { get; set; }
        public DateTime? DoneDate { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// The net, gross and VAT amounts are stored as they are given; nothing here derives one
        /// from the others.
        /// </summary>
        public decimal? CostNetto { get; set; }
        public decimal? CostBrutto { get; set; }
        public decimal? CostVat { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public bool Locked { get; set; }
        public int? BrinonorId { get; set; }
        
        public Project Project { get; set; }

        public virtual Contractor Contractor { get; set; }

        public virtual ICollection<Work> Works { get; set; }

        public virtual ICollection<WorkOrderAttachment> Attachments { get; set; }

        #endregion

        /// <summary>
        /// Hides, rather than overrides, the inherited Clone, so only calls made through a
        /// WorkOrder reference reach it. Keys, ProjectGuid, ContractorGuid and navigation
        /// properties are not copied, so the copy is tied to no project or contractor and has the
        /// empty Works and Attachments from the constructor.
        /// </summary>
        public new WorkOrder Clone()
        {
            return new WorkOrder
            {
                RecordState = RecordState,
                Number = Number,
                Author = Author,
                CreatedDate = CreatedDate,
                TenderDate = TenderDate,
                DoneDate = DoneDate,
                Account = Account,
                CostNetto = CostNetto,
                CostBrutto = CostBrutto,
                CostVat = CostVat,
                InvoiceNumber = InvoiceNumber,
                InvoiceDate = InvoiceDate,
                Locked = Locked,
                BrinonorId = BrinonorId,
            };
        }

        internal class Configuration : EntityTypeConfiguration<WorkOrder>
        {
            public Configuration()
            {
                // Each attachment must point to an order. With cascade off, an order that still
                // has attachments cannot be deleted in the database until they are removed.
                HasMany(e => e.Attachments)
                    .WithRequired(e => e.WorkOrder)
                    .HasForeignKey(e => e.WorkOrderGuid)
                    .WillCascadeOnDelete(false);

                // One-way optional link: Contractor exposes no collection of orders, and a null
                // ContractorGuid leaves the order without a contractor.
                HasOptional(e => e.Contractor)
                    .WithMany()
                    .HasForeignKey(e => e.ContractorGuid);
            }
        }
    }
}
