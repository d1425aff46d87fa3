/*
 * Compaction codes per project with a required text code, a required description and an optional
 * BrinonorId, stored in L_Compaction and linked to one project.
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
    [Table("L_Compaction")]
    public class Compaction : LookuptableBase
    {
        [Required]
        public String Code { get; set; }
        [Required]
        public String Description { get; set; }
        /// <summary>
        /// May be null, so entries without it are still valid.
        /// </summary>
        public int? BrinonorId { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // The text code goes to history as entered.
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<Compaction>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // ProjectGuid is required and names the owning project, whose Compaction
                // collection holds these rows.
                this.HasRequired(e => e.Project).WithMany(e => e.Compaction).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
