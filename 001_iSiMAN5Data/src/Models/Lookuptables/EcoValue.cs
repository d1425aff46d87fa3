/*
 * Defines ecological-value entries in table L_EcoValue, each with a required integer code and a
 * description and belonging to one project. The nested configuration maps inherited columns into
 * that table and links ProjectGuid to the project's EcoValue collection.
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

    [Table("L_EcoValue")]
    public class EcoValue : LookuptableBase
    {
        /// <summary>
        /// Code is a non-nullable int, so Required adds nothing here: an unset code is saved as 0
        /// and passes validation.
        /// </summary>
        [Required]
        public int Code { get; set; }

        [Required]
        public string Description { get; set; }

        public override string GetHistoryValue()
        {
            // Converts the number to text; for example, a code of 3 yields "3".
            return Code.ToString();
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<EcoValue>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: EcoValue [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.EcoValue)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
