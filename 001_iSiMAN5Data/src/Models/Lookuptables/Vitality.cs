/*
 * Vitality lookup entries for a project, each an integer code plus a required description in
 * L_Vitality; history records the code and the configuration requires the owning project.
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
    [Table("L_Vitality")]
    public class Vitality : LookuptableBase
    {
        /// <summary>
        /// An int cannot be null, so this column is always filled; a missing code is saved as 0.
        /// </summary>
        [Required]
        public int Code { get; set; }
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<Vitality>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // The project reaches these rows through its Vitality collection.
                this.HasRequired(e => e.Project).WithMany(e => e.Vitality).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
