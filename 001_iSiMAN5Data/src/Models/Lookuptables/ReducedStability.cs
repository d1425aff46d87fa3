/*
 * Reduced-stability lookup entries per project, each with an integer code and a required
 * description in L_ReducedStability, reported to history by code and owned by one project.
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
    [Table("L_ReducedStability")]
    public class ReducedStability : LookuptableBase
    {
        [Required]
        public int Code { get; set; }
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // History stores the code as text, so code 12 appears as "12".
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<ReducedStability>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // The relationship is required, so ProjectGuid must match an existing project when
                // saved.
                this.HasRequired(e => e.Project).WithMany(e => e.ReducedStability).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
