/*
 * Free-form parameter and value pairs kept per project in I_BrinonorService; no field is required, so
 * Parameter and Value may be null.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("I_BrinonorService")]
    public class BrinonorService : BaseEntity
    {
        public Guid ProjectGuid { get; set; }
        public string Parameter { get; set; }
        public string Value { get; set; }
    }
}
