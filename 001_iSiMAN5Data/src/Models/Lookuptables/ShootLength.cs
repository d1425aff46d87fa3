/*
 * Shoot length choices for one project, given only in words. With no code to show, each row
 * appears in the history by its description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShootLength")]
    public class ShootLength : Base.LookuptableBase
    {
        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Description;
        }

        internal class Configuration : EntityTypeConfiguration<ShootLength>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // ProjectGuid links each row to its required project, and Project.ShootLength
                // gathers them.
                HasRequired(e => e.Project)
                    .WithMany(e => e.ShootLength)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
