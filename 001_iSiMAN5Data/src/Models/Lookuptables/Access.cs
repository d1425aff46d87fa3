/*
 * Access lookup entries per project holding only a required description, stored in L_Access; with
 * no code, the description itself is what change history records.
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
    [Table("L_Access")]
    public class Access : LookuptableBase
    {
        [Required]
        public String Description { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // Editing the description therefore changes the history value too.
            return Description;
        }

        internal class Configuration : EntityTypeConfiguration<Access>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Every entry belongs to one project through ProjectGuid and appears in its Access
                // collection.
                this.HasRequired(e => e.Project).WithMany(e => e.Access).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
