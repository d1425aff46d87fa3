/*
 * Key-value settings of the database, stored as strings in I_DatabaseSettings. Key and Value are
 * required, so null or empty strings fail validation on save.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    /// <summary>
    /// Database settings
    /// </summary>
    [Table("I_DatabaseSettings")]
    public class DbSettings : BaseEntity
    {
        /// <summary>
        /// Known Key values for the multimedia settings; Value holds their text.
        /// </summary>
        public const string MULTIMEDIA_PATH = "MultimediaPath";
        public const string MULTIMEDIA_STORAGE_TYPE = "MultimediaStorageType";

        /// <summary>
        /// Setting key.
        /// </summary>
        [Required]
        public string Key { get; set; }

        /// <summary>
        /// Setting value.
        /// </summary>
        [Required]
        public string Value { get; set; }
    }
}
