/*
 * Defines neighbourhood entries in table L_Neighborhood, each with a required code and description
 * and owned by one project. The nested configuration places inherited base columns in that table
 * and links ProjectGuid to the project's Neighborhood collection.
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

    [Table("L_Neighborhood")]
    public class Neighborhood : LookuptableBase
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

        internal class Configuration : EntityTypeConfiguration<Neighborhood>
        {
            /// <summary>
            /// Runs when Entity Framework builds the model, and its rules then apply to every
            /// Neighborhood query and save.
            /// </summary>
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Neighborhood [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Neighborhood)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
