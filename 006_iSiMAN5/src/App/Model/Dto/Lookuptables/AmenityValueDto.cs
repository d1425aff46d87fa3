/*
 * Wraps an AmenityValue record as a drop-down entry that carries a required code and a required
 * description. The constructor maps the record's values into the fields once the base holds it. A
 * setter does nothing when the new text matches ordinally; otherwise it updates the field and
 * notifies the combo texts that depend on it, then the property.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class AmenityValueDto
		: BaseModelDto<AmenityValue>
		, IComboboxItem
	{
		public AmenityValueDto(AmenityValue modelObject)
			: 	base(modelObject)
		{
			MapFromModelObject();
		}

		#region Code

		private string code;

		[RequiredLocalized]
		public string Code
		{
			get => code;
			set
			{
				if (string.Equals(this.code, value, System.StringComparison.Ordinal))
					return;

				this.code = value;
				// Without these notices, a bound list would keep showing the old joined text. With
				// Code "B" and Description "high", it shows "B - high".
				this.OnPropertyChanged(nameof(DisplayText));
				this.OnPropertyChanged(nameof(CodeText));
				this.OnPropertyChanged(nameof(Code));
			}
		}
		#endregion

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
				this.OnPropertyChanged(nameof(DisplayText));
				this.OnPropertyChanged(nameof(DescriptionText));
				this.OnPropertyChanged(nameof(Description));
			}
		}
		#endregion


		/// <inheritdoc/>
		public string DisplayText => this.Code + " - " + this.Description;

		/// <inheritdoc/>
		public string CodeText => this.Code;

		/// <inheritdoc/>
		public string DescriptionText => this.Description;
	}

}
