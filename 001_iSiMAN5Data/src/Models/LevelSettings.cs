/*
 * Defines one kind of level within a project's settings, with a name, a depth and the user-defined
 * field settings for levels of this kind. Levels point back to it through LevelSettingsGuid. When
 * the repository deletes a settings record, BeforeDelete first deletes its UdfSettings, because
 * the database relationships do not cascade.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Repositories;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_LevelSettings")]
    public class LevelSettings : TrackedEntity
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_LevelSettings";
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_LastChange = nameof(LastChange);
        public const string DEF_RecordState = nameof(RecordState);

        public LevelSettings()
        {
            Levels = new HashSet<Level>();
            UdfSettings = new HashSet<LevelUdfSettings>();
        }

        #region Database mapping

        public Guid ProjectSettingsGuid { get; set; }
        /// <summary>
        /// New instances start at depth 1; when a stored row is loaded, its own value replaces this
        /// default.
        /// </summary>
        public int Depth { get; set; } = 1;
        
        [Required]
        public string Name { get; set; }
        
        public virtual ICollection<Level> Levels { get; set; }
        public virtual ProjectSettings ProjectSettings { get; set; }

        public virtual ICollection<LevelUdfSettings> UdfSettings { get; set; }

        /// <summary>
        /// Passes each UdfSettings row to the repository marked ParentRemoved, whatever state was
        /// given. Levels of this kind are not deleted here, so they still block the delete.
        /// </summary>
        internal override void BeforeDelete(IRepository repository, RecordStates state)
        {
            repository.Delete(UdfSettings, RecordStates.ParentRemoved);
        }
        #endregion

        internal class Configuration : EntityTypeConfiguration<LevelSettings>
        {
            public Configuration()
            {
                // Levels must name their settings, and cascade is off, so settings still in use by
                // a level cannot be deleted in the database.
                HasMany(e => e.Levels)
                    .WithRequired(e => e.LevelSettings)
                    .HasForeignKey(e => e.LevelSettingsGuid)
                    .WillCascadeOnDelete(false);

                HasMany(e => e.UdfSettings)
                    .WithRequired(e => e.LevelSettings)
                    .HasForeignKey(e => e.LevelSettingsGuid)
                    .WillCascadeOnDelete(false);
            }
        }
    }
}
