/*
 * Keeps group-type entries in table L_GroupType, each with a required code and description within
 * one project. Its nested configuration stores inherited base columns in the same table and makes
 * ProjectGuid the mandatory key to the project's GroupType collection.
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

    [Table("L_GroupType")]
    public class GroupType : LookuptableBase
    {
        [Required]
        public string Code { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Returns the code string exactly as stored, with no trimming or change of case, so " A"
        /// and "a" give different values.
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<GroupType>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: GroupType [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.GroupType)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
