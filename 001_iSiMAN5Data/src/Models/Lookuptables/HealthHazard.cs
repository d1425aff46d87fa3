/*
 * Describes health-hazard entries in table L_HealthHazard, with a required code and description
 * per entry, each owned by one project. The nested configuration keeps inherited base columns in
 * that table and requires ProjectGuid to match a project whose HealthHazard collection lists the
 * entry.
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

    [Table("L_HealthHazard")]
    public class HealthHazard : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        /// <summary>
        /// The configuration is nested and internal, so only code in this assembly can register it
        /// with the model builder.
        /// </summary>
        internal class Configuration : EntityTypeConfiguration<HealthHazard>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: HealthHazard [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.HealthHazard)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
