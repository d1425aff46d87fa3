/*
 * Shoot pattern choices for one project, kept in L_ShootPattern together with the base class's
 * columns. Each row is named by its code whenever a change is logged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ShootPattern")]
    public class ShootPattern : Base.LookuptableBase
    {
        /// <summary>
        /// Both the code and the description must be non-empty strings before Entity Framework
        /// validation lets the row be saved.
        /// </summary>
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ShootPattern>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.ShootPattern)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
