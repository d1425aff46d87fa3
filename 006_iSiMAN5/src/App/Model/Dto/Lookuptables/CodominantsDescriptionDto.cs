/*
 * Wraps a CodominantsDescription record as a drop-down entry whose single required Description is
 * used as display, code and description text alike. The constructor fills the field from the
 * record.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class CodominantsDescriptionDto
		: BaseModelDto<CodominantsDescription>
		, IComboboxItem
	{
		public CodominantsDescriptionDto(CodominantsDescription modelObject)
			: 	base(modelObject)
		{
			MapFromModelObject();
		}


		#region Description

		private string description;

		[RequiredLocalized]
		public string Description
		{
			get => description;
			set
			{
				if (string.Equals(this.description, value, System.StringComparison.Ordinal))
					return;

				this.description = value;
				// Every combo text reads Description, so each is raised along with the property.
				// An ordinally equal value raises nothing at all.
				this.OnPropertyChanged(nameof(DisplayText));
				this.OnPropertyChanged(nameof(CodeText));
				this.OnPropertyChanged(nameof(DescriptionText));
				this.OnPropertyChanged(nameof(Description));
			}
		}
		#endregion


		/// <inheritdoc/>
		public string DisplayText => this.Description;

		/// <inheritdoc/>
		public string CodeText => this.Description;

		/// <inheritdoc/>
		public string DescriptionText => this.Description;
	}

}
