/*
 * Protection status choices per project: a coded entry with a description, kept in
 * L_ProtectionStatus with the inherited columns and named by its code when changes are recorded.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_ProtectionStatus")]
    public class ProtectionStatus : Base.LookuptableBase
    {
        /// <summary>
        /// [Required] makes both the code and the description non-null columns, and validation
        /// rejects a null or empty string for either.
        /// </summary>
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<ProtectionStatus>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.ProtectionStatus)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
