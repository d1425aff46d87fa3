/*
 * Abiotic damage lookup entries per project with a required text code and description, stored in
 * L_AbioticDamage and tied to one project by ProjectGuid.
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
    [Table("L_AbioticDamage")]
    public class AbioticDamage : LookuptableBase
    {
        /// <summary>
        /// The code is text here, so values are not limited to numbers, and empty or null codes
        /// fail validation.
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
            // Returns the code unchanged, so history shows exactly what was entered.
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<AbioticDamage>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                this.HasRequired(e => e.Project).WithMany(e => e.AbioticDamage).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
