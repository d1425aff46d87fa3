/*
 * Shrub type choices for one project, with a required code and description per row. The table
 * carries the inherited columns, and the history shows each row by its code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShrubType")]
    public class ShrubType : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ShrubType>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Each type row must point through ProjectGuid to the project listing it in
                // Project.ShrubType.
                HasRequired(e => e.Project)
                    .WithMany(e => e.ShrubType)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
