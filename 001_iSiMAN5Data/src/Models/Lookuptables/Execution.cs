/*
 * Defines execution entries in table L_Execution, which carry only a required description and
 * belong to one project. The nested Entity Framework configuration places inherited base columns
 * in that table and ties ProjectGuid to the project's Execution collection.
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

    [Table("L_Execution")]
    public class Execution : LookuptableBase
    {
        [Required]
        public string Description { get; set; }

        /// <summary>
        /// With no code column, the entry reports its description, so editing the description
        /// changes this value.
        /// </summary>
        public override string GetHistoryValue()
        {
            return Description;
        }

        #region DB Configuration

        /// <summary>
        /// The Project relation is required, so an Execution can only be saved when ProjectGuid
        /// points at an existing project row.
        /// </summary>
        internal class Configuration : EntityTypeConfiguration<Execution>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Execution [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Execution)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
