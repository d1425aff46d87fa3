/*
 * Root system choices for one project, stored in their own table. GetHistoryValue gives the code,
 * so two entries that share a code read alike in the history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_RootSystem")]
    public class RootSystem : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }
        
        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<RootSystem>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Each root system row belongs to exactly one project, found through ProjectGuid
                // and listed in Project.RootSystem.
                HasRequired(e => e.Project)
                    .WithMany(e => e.RootSystem)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
