/*
 * Biotic damage lookup per project with a required text code and description in L_BioticDamage;
 * history reports the code and the configuration requires a project.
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
    [Table("L_BioticDamage")]
    public class BioticDamage : LookuptableBase
    {
        /// <summary>
        /// Text codes allow letters as well as digits; null or empty fails validation.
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

        internal class Configuration : EntityTypeConfiguration<BioticDamage>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // A saved entry's ProjectGuid must reference an existing project, which lists it
                // under BioticDamage.
                this.HasRequired(e => e.Project).WithMany(e => e.BioticDamage).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
