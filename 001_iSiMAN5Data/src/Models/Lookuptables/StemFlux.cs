/*
 * Stem flux choices owned by a project: a code and description per row, held in L_StemFlux with
 * the base properties, and named by code in change history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_StemFlux")]
    public class StemFlux : Base.LookuptableBase
    {
        /// <summary>
        /// Required, so a null or empty code fails validation and the column is non-null.
        /// </summary>
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<StemFlux>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.StemFlux)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
