/*
 * Shrub height classes for one project, each a code with its description, stored in their own
 * table along with the inherited columns and reported by code in the history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShrubHeightClass")]
    public class ShrubHeightClass : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ShrubHeightClass>
        {
            public Configuration()
            {
                // Maps the base class's properties into L_ShrubHeightClass, so the table holds
                // every column on its own.
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.ShrubHeightClass)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
