/*
 * Branch lookup codes for each project, with a required text code and description stored in
 * L_Branches, the code used for history and the project link enforced by the configuration.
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
    [Table("L_Branches")]
    public class Branches : LookuptableBase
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
            // The stored code string is returned unchanged for the history entry.
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<Branches>
        {
            public Configuration()
            {
                Map(m =>
                {
                    // Inherited columns are written into L_Branches itself.
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.Branches).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
