/*
 * Stores one project's chart setup in I_Chart. Because it is a TrackedEntity, the repository
 * deletes it softly by changing RecordState. Name and Author are required, so saving without them
 * fails validation. ChartData is mapped to the column Chart because C# forbids a member named like
 * its class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("I_Chart")]
    public class Chart : TrackedEntity
    {
        /// <summary>
        /// Project identifier.
        /// </summary>
        public Guid ProjectGuid { get; set; }

        /// <summary>
        /// Chart name.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Chart author.
        /// </summary>
        [Required] 
        public string Author { get; set; }

        /// <summary>
        /// Chart description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Chart XML setup.
        /// </summary>
        [Column("Chart")]
        public string ChartData { get; set; }
    }
}
