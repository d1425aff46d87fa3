/*
 * Models inspection-cycle entries in table L_InspectionCycle: a month count, a required
 * description and the owning project. The nested configuration maps inherited columns into that
 * table and links ProjectGuid to the project's InspectionCycle collection.
 */
namespace iSiMAN5.Data.Models.Lookuptables
{
    using iSiMAN5.Data.Models.Base;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration;
    using System.Data.Entity.ModelConfiguration.Configuration;

    [Table("L_InspectionCycle")]
    public class InspectionCycle : LookuptableBase
    {
        /// <summary>
        /// Months is a non-nullable int with no range check, so 0 or a negative count is stored as
        /// given.
        /// </summary>
        public int Months { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            // Reports the description rather than Months, so two cycles with equal months but
            // different descriptions give different values.
            return Description;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<InspectionCycle>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: InspectionCycle [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.InspectionCycle)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
