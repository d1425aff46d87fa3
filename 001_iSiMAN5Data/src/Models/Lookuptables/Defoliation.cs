/*
 * Models a defoliation entry in table L_Defoliation with a required code and description, tied to
 * exactly one project. Entity Framework reads the nested configuration to place inherited base
 * columns in the same table and to join ProjectGuid to the project's Defoliation collection.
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

    [Table("L_Defoliation")]
    public class Defoliation : LookuptableBase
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

        internal class Configuration : EntityTypeConfiguration<Defoliation>
        {
            public Configuration()
            {
                // Calling Map with MapInheritedProperties keeps the inherited columns in
                // L_Defoliation, so one row holds a whole entry.
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Defoliation [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Defoliation)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
