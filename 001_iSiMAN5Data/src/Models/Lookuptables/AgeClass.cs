/*
 * Age classes per project: a required text code, a required description and an optional BrinonorId,
 * kept in L_AgeClass with base columns mapped in and a required project link.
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
    [Table("L_AgeClass")]
    public class AgeClass : LookuptableBase
    {
        [Required]
        public String Code { get; set; }
        [Required]
        public String Description { get; set; }
        /// <summary>
        /// Nullable, so entries may leave it empty.
        /// </summary>
        public int? BrinonorId { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // The text code is used as is for history, so a code "A" is recorded as "A".
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<AgeClass>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.AgeClass).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
