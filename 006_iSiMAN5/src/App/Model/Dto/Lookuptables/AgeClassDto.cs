/*
 * Wraps an AgeClass record as an editable drop-down entry with a required code and description.
 * After the base receives the record, the constructor copies its values into the fields. Setters
 * return early on an ordinally equal value and otherwise announce every combo text derived from
 * the changed field, then the field itself.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class AgeClassDto
		: BaseModelDto<AgeClass>
		, IComboboxItem
	{
		public AgeClassDto(AgeClass modelObject)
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
				// Code feeds both CodeText and DisplayText, so both are raised. For example, Code
				// "2" with Description "young" displays as "2 - young".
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
