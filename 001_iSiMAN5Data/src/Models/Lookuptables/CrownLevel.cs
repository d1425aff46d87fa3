/*
 * Defines a crown-level entry stored in table L_CrownLevel, with a required code and description,
 * and its Entity Framework mapping. Each entry belongs to exactly one project through ProjectGuid,
 * and the project lists its entries in its CrownLevel collection.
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

    [Table("L_CrownLevel")]
    public class CrownLevel : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Returns Code unchanged, so two entries with the same code give the same value here.
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<CrownLevel>
        {
            public Configuration()
            {
                Map(m =>
                {
                    // MapInheritedProperties puts the columns inherited from LookuptableBase into
                    // L_CrownLevel itself, beside Code and Description.
                    m.MapInheritedProperties();
                });

                //Relationship: CrownLevel [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.CrownLevel)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
