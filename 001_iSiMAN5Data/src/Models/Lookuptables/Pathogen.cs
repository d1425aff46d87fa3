/*
 * Defines pathogen entries in table L_Pathogen with required scientific and localized names, an
 * optional pathogen type and an optional BrinonorId, each owned by one project. The nested
 * configuration maps inherited columns, requires the project link and makes the type link
 * optional.
 */
namespace iSiMAN5.Data.Models.Lookuptables
{
    using iSiMAN5.Data.Models.Base;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration;
    using System.Data.Entity.ModelConfiguration.Configuration;

    [Table("L_Pathogen")]
    public class Pathogen : LookuptableBase
    {
        /// <summary>
        /// Nullable key behind PathogenType. Null means the pathogen has no type, and the
        /// configuration below ties this key to the navigation.
        /// </summary>
        public Guid? PathogenTypeGuid { get; set; }

        [Required]
        public string ScientificName { get; set; }

        [Required]
        public string LocalizedName { get; set; }

        public virtual PathogenType PathogenType { get; set; }

        public int? BrinonorId { get; set; }

        public override string GetHistoryValue()
        {
            return ScientificName;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<Pathogen>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Pathogen [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Pathogen)
                    .HasForeignKey(e => e.ProjectGuid);

                // WithMany() takes no argument, so no inverse collection is mapped on PathogenType
                // and the link is reached only from the pathogen side.
                this.HasOptional(e => e.PathogenType)
                    .WithMany()
                    .HasForeignKey(e => e.PathogenTypeGuid);
            }
        }

        #endregion
    }
}
