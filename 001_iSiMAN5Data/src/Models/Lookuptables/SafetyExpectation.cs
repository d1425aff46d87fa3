/*
 * Safety expectation choices scoped to a project, each a required code and description in
 * L_SafetyExpectation, with the base class's properties mapped into the same table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_SafetyExpectation")]
    public class SafetyExpectation : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// A history entry shows this row's code, not its description.
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<SafetyExpectation>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // ProjectGuid is the required foreign key to the owning project.
                HasRequired(e => e.Project)
                    .WithMany(e => e.SafetyExpectation)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
