/*
 * Pathogen location choices for one project. Each can be tied to a fixed part of the tree through
 * ImportLocation and is named by its code in the history.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models.Lookuptables
{
    [Table("L_PathogenLocation")]
    public class PathogenLocation : Base.LookuptableBase
    {
        [Required]
        public string Code { get; set; }


        [Required]
        public string Description { get; set; }


        /// <summary>
        /// Entity Framework stores this enum by its integer position, so Crown is 0 and Roots is 3.
        /// Inserting or reordering members would change what saved rows mean.
        /// </summary>
        public enum ImportLocations
        {
            Crown,
            CrownBase,
            Stem,
            Roots
        }
        /// <summary>
        /// Nullable, so an entry that matches none of the four parts stays null.
        /// </summary>
        public ImportLocations? ImportLocation { get; set; }

        public override string GetHistoryValue()
        {
            return Code;
        }

        internal class Configuration : EntityTypeConfiguration<PathogenLocation>
        {
            public Configuration()
            {
                Map(m =>
                {
                    m.MapInheritedProperties();
                });

                HasRequired(e => e.Project)
                    .WithMany(e => e.PathogenLocation)
                    .HasForeignKey(e => e.ProjectGuid);
            }
        }
    }
}
