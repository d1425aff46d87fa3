/*
 * Shoot growth choices for one project, each a code and description stored in their own table with
 * the inherited columns and named by code when changes are logged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShootGrowth")]
    public class ShootGrowth : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ShootGrowth>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // The link is required, so a row whose ProjectGuid matches no project cannot be
                // saved; Project.ShootGrowth lists the rows.
                HasRequired(e => e.Project)
                    .WithMany(e => e.ShootGrowth)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
