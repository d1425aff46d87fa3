/*
 * Contractor records kept per project: only the name is required, while address, phone, email,
 * website, comments, CnCode and BrinonorId are optional; the name serves as the history value and the
 * configuration stores rows in L_Contractor tied to one project.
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
    [Table("L_Contractor")]
    public class Contractor : LookuptableBase
    {
        /// <summary>
        /// Name is the only required field; null or empty names fail validation.
        /// </summary>
        [Required]
        public String Name { get; set; }
        /// <summary>
        /// All remaining strings are optional and map to nullable columns.
        /// </summary>
        public String Street { get; set; }
        public String Town { get; set; }
        public String Zip { get; set; }
        public String OwnerName { get; set; }
        public String RepresentativeName { get; set; }
        public String TelOffice { get; set; }
        public String TelMobile { get; set; }
        public String TelPrivate { get; set; }
        public String Fax { get; set; }
        public String Email1 { get; set; }
        public String Email2 { get; set; }
        public String Website { get; set; }
        public String Comments { get; set; }
        public String CnCode { get; set; }
        public int? BrinonorId { get; set; }

        /// <summary>
        /// For History 
        /// </summary>
        public override string GetHistoryValue()
        {
            // Renaming a contractor therefore changes the value recorded in history.
            return Name;
        }

        internal class Configuration : EntityTypeConfiguration<Contractor>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                // Each contractor belongs to one project via ProjectGuid and appears in its
                // Contractor collection.
                this.HasRequired(e => e.Project).WithMany(e => e.Contractor).HasForeignKey(e => e.ProjectGuid);
            }

        }
    }
}
