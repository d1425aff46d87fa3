/*
 * Describes a crown-sector entry kept in table L_CrownSector: a required code and description,
 * plus the Entity Framework rules that bind it to one project. The nested Configuration maps
 * inherited columns into the same table and links ProjectGuid to the project's CrownSector
 * collection.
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

    [Table("L_CrownSector")]
    public class CrownSector : LookuptableBase
    {
        /// <summary>
        /// Required on a string makes the column non-nullable. By default, Entity Framework
        /// validation also rejects an empty string before saving.
        /// </summary>
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<CrownSector>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: CrownSector [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.CrownSector)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
