/*
 * Stores one level's value for a level-scoped user-defined field, linking a Level to the
 * LevelUdfSettings that defines the field, and maps UdfSettingsGuid as the key to that settings
 * row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    public class LevelUdfData : UdfData
    {
        // parent and children

        [Required]
        public Guid LevelGuid { get; set; }

        public virtual Level Level { get; set; }

        [Required]
        [Column("UdfSettingsGuid")]
        public Guid UdfSettingsGuid { get; set; }

        public virtual LevelUdfSettings LevelUdfSettings { get; set; }

        // configuration stuff

        internal class Configuration : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<LevelUdfData>
        {
            public Configuration()
            {
                // Required relationship: a value cannot be saved without its settings, and the
                // settings' UdfData set is the inverse side that LevelUdfSettings deletes with
                // itself.
                HasRequired(e => e.LevelUdfSettings)
                    .WithMany(e => e.UdfData)
                    .HasForeignKey(e => e.UdfSettingsGuid);
            }
        }
    }
}
