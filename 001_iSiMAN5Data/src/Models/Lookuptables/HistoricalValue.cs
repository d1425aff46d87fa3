/*
 * Defines historical-value entries stored in L_HistoricalValue, each with a required code and
 * description and bound to one project. The nested configuration places inherited columns in that
 * table and connects ProjectGuid with the project's HistoricalValue collection.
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

    [Table("L_HistoricalValue")]
    public class HistoricalValue : LookuptableBase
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

        internal class Configuration : EntityTypeConfiguration<HistoricalValue>
        {
            public Configuration()
            {
                Map(m =>
                {
                    // MapInheritedProperties makes L_HistoricalValue hold the inherited base
                    // columns beside Code and Description, so a single row is a complete entry.
                    m.MapInheritedProperties();
                });

                //Relationship: HistoricalValue [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.HistoricalValue)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
