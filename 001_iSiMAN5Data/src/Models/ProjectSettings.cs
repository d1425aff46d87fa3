/*
 * Holds one project's settings row: evaluate button labels, attachment image quality,
 * mandatory-field strings, a report logo and links to map, level and user-defined-field settings.
 * The logo is stored as a private byte array and exposed as a lazily decoded WPF image. The nested
 * Configuration wires the relationships and maps the private column, and BeforeDelete removes
 * child settings because the relationships do not cascade.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using System.Windows.Media.Imaging;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.Data.Models
{
	[Table("D_ProjectSettings")]
	public class ProjectSettings : TrackedEntity
	{
		#region private members

		/// <summary>
		/// Cache for the decoded logo, filled on the first read of ReportLogo or by its setter.
		/// </summary>
		BitmapImage _reportLogoImage;

		#endregion
		
		#region ctors

		public ProjectSettings()
		{
			LevelSettings = new HashSet<LevelSettings>();
			UdfSettings = new HashSet<ProjectUdfSettings>();
		}
		#endregion

		#region props
		/// <summary>
		/// Null fails validation but an empty label passes, which the empty default of this label
		/// relies on.
		/// </summary>
		[Required(AllowEmptyStrings = true)]
		public string EvaluateButton0Label { get; set; } = "";
		[Required(AllowEmptyStrings = true)]
		public string EvaluateButton2Label { get; set; } = "2";
		[Required(AllowEmptyStrings = true)]
		public string EvaluateButton3Label { get; set; } = "3";
		[Required(AllowEmptyStrings = true)]
		public string EvaluateButton4Label { get; set; } = "4";
		[Required(AllowEmptyStrings = true)]
		public string EvaluateButton5Label { get; set; } = "5";
		public ImageQuality AttachmentImageQuality { get; set; } = ImageQuality.Medium;

		#endregion props

		#region private props

		[Column("ReportLogo")]
		private byte[] ReportLogoBytes { get; set; }

		#endregion

		[NotMapped]
		public BitmapImage ReportLogo
		{
			get
			{
				// Decodes only while the cache is empty; if decoding throws, the exception is
				// swallowed and null is returned, so every later read tries the decode again.
				if (_reportLogoImage == null && ReportLogoBytes != null)
				{
					try
					{
						_reportLogoImage = ReportLogoBytes.ToBitmapImage();
					}
					catch
					{
					}
				}

				return _reportLogoImage;
			}
			set
			{
				_reportLogoImage = value;
				// Setting an image re-encodes it into ReportLogoBytes; setting null clears both
				// the cache and the stored bytes.
				if (_reportLogoImage != null)
				{
					ReportLogoBytes = _reportLogoImage.ToByteArray();
					return;
				}

				ReportLogoBytes = null;
			}
		}

		public string TreeMandatoryFields { get; set; }
		public string TreeGroupMandatoryFields { get; set; }
		public string ShrubMandatoryFields { get; set; }
		public string ShrubGroupMandatoryFields { get; set; }
		public bool DuplicateTags { get; set; }

		public virtual ProjectMapSettings ProjectMapSettings { get; set; }

		public virtual Project Project { get; set; }

		public virtual ICollection<LevelSettings> LevelSettings { get; set; }

		public virtual ICollection<ProjectUdfSettings> UdfSettings { get; set; }

		#region Overrides

		/// <summary>
		/// Both child collections are configured without cascade delete, so they are removed here,
		/// marked ParentRemoved, before the settings row goes.
		/// </summary>
		internal override void BeforeDelete(IRepository repository, RecordStates state)
		{
			repository.Delete(LevelSettings, RecordStates.ParentRemoved);
			repository.Delete(UdfSettings, RecordStates.ParentRemoved);
		}

		#endregion

		internal class Configuration : EntityTypeConfiguration<ProjectSettings>
		{
			public Configuration()
			{
				HasMany(e => e.LevelSettings)
					.WithRequired(e => e.ProjectSettings)
					.HasForeignKey(e => e.ProjectSettingsGuid)
					.WillCascadeOnDelete(false);

				HasMany(e => e.UdfSettings)
					.WithRequired(e => e.ProjectSettings)
					.HasForeignKey(e => e.ProjectSettingsGuid)
					.WillCascadeOnDelete(false);
				
				// Entity Framework skips private properties by convention; naming it here, inside
				// the class, maps the logo column.
				Property(x => x.ReportLogoBytes);

				// One-to-one link with ProjectSettings as the principal, so a map settings row
				// cannot exist without its settings row.
				HasRequired(e => e.ProjectMapSettings)
					.WithRequiredPrincipal(x => x.ProjectSettings);
			}
		}
	}
}
