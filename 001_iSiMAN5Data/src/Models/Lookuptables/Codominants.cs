/*
 * Codominants lookup rows, one list per project: an integer code, a required description and an
 * optional BrinonorId, kept in L_Codominants with inherited columns mapped in.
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
    [Table("L_Codominants")]
    public class Codominants : LookuptableBase
    {
        [Required]
        public int Code { get; set; }
        /// <summary>
        /// Required on a string rejects both null and empty text during Entity Framework
        /// validation.
        /// </summary>
        [Required]
        public String Description { get; set; }
        public int? BrinonorId { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            return Code.ToString();
        }

        internal class Configuration : EntityTypeConfiguration<Codominants>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // ProjectGuid is the foreign key, and the project lists these rows through its
                // Codominants collection.
                this.HasRequired(e => e.Project).WithMany(e => e.Codominants).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
