/*
 * Holds crown-shape entries in table L_CrownShape, each with a required code and description and
 * owned by one project. Its nested configuration keeps the inherited base columns in that table
 * and makes the project link mandatory through ProjectGuid.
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

    [Table("L_CrownShape")]
    public class CrownShape : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Returns the code, not the description, so renaming the description leaves this value
        /// unchanged.
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        /// <summary>
        /// The constructor's rules take effect only once this configuration is added to the model
        /// builder's configurations.
        /// </summary>
        internal class Configuration : EntityTypeConfiguration<CrownShape>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: CrownShape [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.CrownShape)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
