/*
 * Base for both kinds of user-defined field settings, stored together in D_UdfSettings and told
 * apart by an integer Type column. It owns the option list, deletes those options through the
 * repository because the database will not cascade them, and returns its name as the history
 * value.
 */
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models
{
    [Table("D_UdfSettings")]
    public class UdfSettings : TrackedEntity, IInventoryItemHistoryLookup
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_UdfSettings";
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_LastChange = nameof(LastChange);
        public const string DEF_LevelSettingsGuid = nameof(LevelUdfSettings.LevelSettingsGuid);
        public const string DEF_RecordState = nameof(RecordState);

        public UdfSettings()
        {
            UdfOptions = new HashSet<UdfOption>();
        }
        public enum UdfSettingsModes
        {
            ChooseFromOptions,
            OptionOrEnterCustom,
            OptionOrAddCustom
        }
        /// <summary>
        /// Stored as the Type discriminator, where ProjectUdf is 0 and LevelUdf is 1; reordering
        /// these members would make existing rows load as the other subclass.
        /// </summary>
        public enum UdfTypes
        {
            ProjectUdf,
            LevelUdf
        }
        [Required]
        public string Name { get; set; }
        public UdfSettingsModes Mode { get; set; }

        public virtual ICollection<UdfOption> UdfOptions { get; set; }


        // configuration stuff

        internal class Configuration : EntityTypeConfiguration<UdfSettings>
        {
            public Configuration()
            {
                // Cascade is off, so options must be removed by the BeforeDelete step below before
                // the settings row can be deleted.
                HasMany(e => e.UdfOptions)
                    .WithRequired(e => e.UdfSettings)
                    .HasForeignKey(e => e.UdfSettingsGuid)
                    .WillCascadeOnDelete(false);

                // Rows with Type 0 load as ProjectUdfSettings and rows with Type 1 as
                // LevelUdfSettings.
                Map<ProjectUdfSettings>(m => m.Requires("Type").HasValue((int)UdfTypes.ProjectUdf));
                Map<LevelUdfSettings>(m => m.Requires("Type").HasValue((int)UdfTypes.LevelUdf));

            }
        }

        // Handling for delete

        internal override void BeforeDelete(IRepository repository, RecordStates state)
        {
            // Both subclasses call this first and then delete their own value rows.
            repository.Delete<UdfOption>(UdfOptions, RecordStates.ParentRemoved);
        }

        public string GetHistoryValue()
        {
            return Name;
        }
    }
}
