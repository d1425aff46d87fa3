/*
 * Per-project lookup entry with an integer code, a required description and an optional BrinonorId,
 * stored in table L_TotalResult; the code becomes the history value and the nested configuration
 * binds each row to one project.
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
    [Table("L_TotalResult")]
    public class TotalResult : LookuptableBase
    {
        [Required]
        public int Code { get; set; }
        [Required]
        public String Description { get; set; }
        public int? BrinonorId { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // Code 3 is recorded as "3".
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<TotalResult>
        {
            public Configuration()
            {
                Map(m =>
                {
                    // Base-class columns go into this entity's own table rather than a shared one.
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.TotalResult).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
