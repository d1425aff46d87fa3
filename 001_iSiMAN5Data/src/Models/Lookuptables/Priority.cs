/*
 * Inspection priority choices for one project, each pairing a code and description with an
 * interval in months. Rows are tied to their project and logged by code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_Priority")]
    public class Priority : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// A decimal, so a fractional interval such as 1.5 months can be stored.
        /// </summary>
        [Required]
        public decimal Months { get; set; }

        public int? BrinonorId { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<Priority>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // This relationship is required, so ProjectGuid must name an existing project.
                HasRequired(e => e.Project)
                    .WithMany(e => e.Priority)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
