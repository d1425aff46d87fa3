/*
 * Per-project deadwood lookup with an integer code, a required description and a nullable BrinonorId;
 * the code is what change history records, and the configuration maps inherited columns into
 * L_Deadwood and requires a project.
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
    [Table("L_Deadwood")]
    public class Deadwood : LookuptableBase
    {
        /// <summary>
        /// Code is a non-nullable int, so the column is never null and an unset code is stored as
        /// 0.
        /// </summary>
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
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<Deadwood>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.Deadwood).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
