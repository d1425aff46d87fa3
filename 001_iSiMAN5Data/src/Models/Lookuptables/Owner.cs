/*
 * Models owner entries in table L_Owner: a required name, optional address, phone, email and
 * comment fields, and the owning project. The nested configuration maps inherited columns into
 * L_Owner and links ProjectGuid to the project's Owner collection.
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

    [Table("L_Owner")]
    public class Owner : LookuptableBase
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Street through Comments carry no Required attribute, so each maps to a nullable column
        /// and may be left null or empty.
        /// </summary>
        public string Street { get; set; }

        public string Town { get; set; }

        public string Zip { get; set; }

        public string Tel1 { get; set; }

        public string Tel2 { get; set; }

        public string Email { get; set; }

        public string Comments { get; set; }

        public override string GetHistoryValue()
        {
            // Returns Name, which is the only field of Owner marked Required.
            return Name;
        }

        #region DB Configuration

        internal class Configuration : EntityTypeConfiguration<Owner>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                //Relationship: Owner [M] <--> [1] Project
                //---------------------------
                this.HasRequired(e => e.Project)
                    .WithMany(e => e.Owner)
                    .HasForeignKey(e => e.ProjectGuid);


            }
        }

        #endregion
    }
}
