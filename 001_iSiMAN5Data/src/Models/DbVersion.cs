/*
 * Records a database version together with the user and the local time it was written, storing the
 * version as text and parsing it on read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
	[Table("I_Version")]
	public class DbVersion : BaseEntity
	{
		[Required]
		[Column("Version")]
		private string VersionString { get; set; }

		[Required]
		[NotMapped]
		public Version Version
		{
			get
			{
				// Missing or unparsable text falls back to 0.0 and writes that back to
				// VersionString, so merely reading can change the stored value.
				try
				{
					return new Version(VersionString);
				}
				catch (Exception)
				{
					var defaultValue = new Version();
					VersionString = defaultValue.ToString();
					return defaultValue;
				}
			}
			set
			{
				VersionString = value.ToString();
			}
		}
		[Required]
		public string UserName { get; set; }

		public DateTime Date { get; set; } = DateTime.Now;

		internal class Configuration : EntityTypeConfiguration<DbVersion>
		{
			public Configuration()
			{
				Property(x => x.VersionString);
			}
		}
	}
}
