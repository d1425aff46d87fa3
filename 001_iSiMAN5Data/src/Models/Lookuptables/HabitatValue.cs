/*
 * Holds habitat-value entries in table L_HabitatValue, each with a required code and description
 * tied to one project. The nested Entity Framework configuration maps inherited columns into that
 * table and binds ProjectGuid to the project's HabitatValue collection.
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

    [Table("L_HabitatValue")]
    public class HabitatValue : LookuptableBase
    {
        /// <summary>
        /// Nothing in this mapping limits the length of Code or makes it unique, so two entries in
        /// one project may share a code.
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

        internal class Configuration : EntityTypeConfiguration<HabitatValue>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: HabitatValue [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.HabitatValue)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
