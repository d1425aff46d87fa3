/*
 * Stores a saved query in I_Query. Because it is a TrackedEntity, the repository deletes it softly
 * by changing RecordState. Unlike Chart, ProjectGuid is nullable, so a query can belong to no
 * project. Name, Author and Category are required and fail validation when null or empty.
 * QueryData holds the definition, and Sql, Report and Chart hold text tied to its result.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    /// <summary>
    /// QueryData is mapped to the column Query because C# forbids a member named like its enclosing
    /// class.
    /// </summary>
    [Table("I_Query")]
    public class Query : TrackedEntity
    {
        /// <summary>
        /// Project identifier.
        /// </summary>
        public Guid? ProjectGuid { get; set; }
        
        /// <summary>
        /// Query name.
        /// </summary>
        [Required] 
        public string Name { get; set; }

        /// <summary>
        /// Query author.
        /// </summary>
        [Required]
        public string Author { get; set; }

        /// <summary>
        /// Category.
        /// </summary>
        [Required]
        public string Category { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Distinct records.
        /// </summary>
        public bool Distinct { get; set; }

        /// <summary>
        /// Query definition.
        /// </summary>
        [Column("Query")]
        public string QueryData { get; set; }
        
        /// <summary>
        /// SQL for query result.
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// Report with query result.
        /// </summary>
        public string Report { get; set; }

        /// <summary>
        /// Chart for query result.
        /// </summary>
        public string Chart { get; set; }
    }
}
