/*
 * Defines location entries in table L_Location with a required code and description, each
 * belonging to exactly one project. The nested configuration keeps inherited base columns in
 * L_Location and makes ProjectGuid the required link to the project's Location collection.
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

    [Table("L_Location")]
    public class Location : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            // Code is the reported value, so a null Code, which validation normally stops at save
            // time, would make this return null.
            return Code;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<Location>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Location [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Location)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
