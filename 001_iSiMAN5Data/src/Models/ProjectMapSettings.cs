/*
 * Holds a project's map settings as one string in table D_ProjectSettings, linked to its
 * ProjectSettings through a navigation property.
 */
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_ProjectSettings")]
    public class ProjectMapSettings : BaseEntity
    {
        /// <summary>
        /// Map settings.
        /// </summary>
        public string MapSettings { get; set; }
        
        /// <summary>
        /// Related project settings.
        /// </summary>
        public virtual ProjectSettings ProjectSettings { get; set; }
    }
}
