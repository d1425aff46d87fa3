/*
 * Vigor codes kept per project: an integer code and a required description in table L_Vigor,
 * reported to change history by code and linked to exactly one project.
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
    [Table("L_Vigor")]
    public class Vigor : LookuptableBase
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
            // Code 0 is written as "0".
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<Vigor>
        {
            public Configuration()
            {
                // Inherited base properties become columns of L_Vigor itself, so no base table is
                // joined.
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.Vigor).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
