/*
 * Amenity value codes per project with a required text code and description in L_AmenityValue; the
 * code serves as the history value and the configuration fixes the project link.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_AmenityValue")]
    public class AmenityValue : LookuptableBase
    {
        /// <summary>
        /// Required rejects null and empty strings when Entity Framework validates on save.
        /// </summary>
        [Required]
        public String Code { get; set; }
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<AmenityValue>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // ProjectGuid links each entry to its project's AmenityValue collection.
                this.HasRequired(e => e.Project).WithMany(e => e.AmenityValue).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
