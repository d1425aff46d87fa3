/*
 * Bud quantity codes per project: a required text code and description in L_BudQuantity, with the
 * code reported to history and every row bound to one project.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_BudQuantity")]
    public class BudQuantity : LookuptableBase
    {
        /// <summary>
        /// Empty strings count as missing here, so a blank code is rejected on validation.
        /// </summary>
        [Required]
        public String Code { get; set; }
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<BudQuantity>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // The project exposes these rows as its BudQuantity collection, keyed by
                // ProjectGuid.
                this.HasRequired(e => e.Project).WithMany(e => e.BudQuantity).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
