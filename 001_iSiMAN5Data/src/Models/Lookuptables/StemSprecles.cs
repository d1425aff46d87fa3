/*
 * StemSprecles choices for one project, each a required code and description in L_StemSprecles,
 * with the base class's columns mapped into that same table and the code used in the history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_StemSprecles")]
    public class StemSprecles : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<StemSprecles>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Every row belongs to one project through ProjectGuid and is listed in
                // Project.StemSprecles.
                HasRequired(e => e.Project)
                    .WithMany(e => e.StemSprecles)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
