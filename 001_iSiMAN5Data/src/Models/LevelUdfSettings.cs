/*
 * Defines a user-defined field for levels and owns the per-level values in UdfData. On delete the
 * base step removes the options first, then every value is deleted with the ParentRemoved state;
 * Clone builds a new, unsaved settings object with the same name, mode, state and copied options.
 */
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class LevelUdfSettings : UdfSettings
    {
                 public LevelUdfSettings()
        {
            UdfData = new HashSet<LevelUdfData>();
        }
        [Required]
        public Guid LevelSettingsGuid { get; set; }

        public virtual LevelSettings LevelSettings { get; set; }
        public virtual ICollection<LevelUdfData> UdfData { get; set; }

        // Stuff that is alwas the same

        internal override void BeforeDelete(IRepository repository, RecordStates state)
        {
            base.BeforeDelete(repository, state);
            repository.Delete<LevelUdfData>(UdfData, RecordStates.ParentRemoved);
        }


        public LevelUdfSettings Clone()
        {
            // LevelSettingsGuid and the value rows are not copied, so the clone has no parent
            // until the caller sets one.
            var clone = new LevelUdfSettings
            {
                Name = Name,
                Mode = Mode,
                RecordState = RecordState,
            };
            foreach (var o in UdfOptions)
            {
                var oClone = o.Clone();
                oClone.UdfSettingsGuid = clone.Guid;
                clone.UdfOptions.Add(oClone);
            }
            return clone;
        }
    }
}
