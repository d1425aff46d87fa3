/*
 * Pathogen type choices for one project. Each row has a required code and description, lives in
 * its own table with the base columns, and is named by its code in the history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_PathogenType")]
    public class PathogenType : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<PathogenType>
        {
            public Configuration()
            {
                // MapInheritedProperties puts the base class's columns into L_PathogenType itself,
                // not into a shared base table.
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.PathogenType)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
