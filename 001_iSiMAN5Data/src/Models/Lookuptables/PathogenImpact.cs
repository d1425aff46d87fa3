/*
 * Pathogen impact choices for one project, kept in their own table with the inherited columns
 * mapped in. GetHistoryValue names a row by its code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_PathogenImpact")]
    public class PathogenImpact : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<PathogenImpact>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // A row cannot be saved without a project: ProjectGuid holds the key, and
                // Project.PathogenImpact gathers the rows.
                HasRequired(e => e.Project)
                    .WithMany(e => e.PathogenImpact)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
