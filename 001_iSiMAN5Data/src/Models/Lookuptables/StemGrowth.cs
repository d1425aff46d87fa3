/*
 * Stem growth choices for one project, stored in their own table with the inherited columns.
 * GetHistoryValue returns the code, so the history shows the code rather than the description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_StemGrowth")]
    public class StemGrowth : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<StemGrowth>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // A required project link: ProjectGuid cannot be left without a matching project,
                // and Project.StemGrowth collects the rows.
                HasRequired(e => e.Project)
                    .WithMany(e => e.StemGrowth)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
