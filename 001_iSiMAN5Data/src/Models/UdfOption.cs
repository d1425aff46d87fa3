/*
 * One selectable value of a user-defined field, stored in D_UdfOption and tied to its settings by
 * UdfSettingsGuid.
 */
using iSiMAN5.Data.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace iSiMAN5.Data.Models
{
    [Table("D_UdfOption")]
    public class UdfOption : TrackedEntity
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_UdfOption";
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_LastChange = nameof(LastChange);
        public const string DEF_RecordState = nameof(RecordState);
        public const string DEF_UdfSettingsGuid = nameof(UdfSettingsGuid);

        [Required]
        public Guid UdfSettingsGuid { get; set; }

        [Required]
        public string Value { get; set; }
        public virtual UdfSettings UdfSettings { get; set; }

        public int? BrinonorId { get; set; }

        public UdfOption Clone()
        {
            // Only Value and RecordState are copied; BrinonorId and UdfSettingsGuid stay unset, and
            // the settings clones fill in the key.
            return new UdfOption
            {
                Value =  Value,
                RecordState = RecordState,
            };
        }
    }
}
