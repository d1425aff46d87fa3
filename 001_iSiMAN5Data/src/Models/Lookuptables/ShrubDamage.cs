/*
 * Shrub damage choices belonging to one project, each with a required code and description. The
 * code is what the change history shows for an entry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShrubDamage")]
    public class ShrubDamage : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }
        
        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ShrubDamage>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Required one-to-many: one project owns many damage rows, and each row keeps the
                // project's key in ProjectGuid.
                HasRequired(e => e.Project)
                    .WithMany(e => e.ShrubDamage)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
