/*
 * Holds longevity entries in table L_Longevity: a required code and description, an optional
 * BrinonorId and the owning project. The nested Entity Framework configuration maps inherited columns
 * into that table and ties ProjectGuid to the project's Longevity collection.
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

    [Table("L_Longevity")]
    public class Longevity : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// The column is nullable, so rows may have no BrinonorId, and nothing in this mapping requires
        /// it to be unique or set.
        /// </summary>
        public int? BrinonorId { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<Longevity>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Longevity [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Longevity)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
