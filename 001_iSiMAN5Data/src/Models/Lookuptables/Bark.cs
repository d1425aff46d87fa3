/*
 * Bark lookup codes kept per project: a required text code and description in L_Bark, with the
 * code reported to history and each row owned by one project.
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
    [Table("L_Bark")]
    public class Bark : LookuptableBase
    {
        [Required]
        public String Code { get; set; }
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // History receives the code string unchanged, with no formatting applied.
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<Bark>
        {
            public Configuration()
            {
                Map(m =>
                {
                    // Base-class properties are mapped as columns of L_Bark, not of a separate
                    // base table.
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.Bark).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
