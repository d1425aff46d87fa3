/*
 * Wraps an AbioticDamage record as an editable drop-down entry with a required code and a required
 * description. The constructor hands the record to the base and then calls MapFromModelObject to
 * fill the fields. Each setter ignores an unchanged value; otherwise it stores the value and
 * raises change notices, first for the combo texts built from it and then for itself.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class AbioticDamageDto
		: BaseModelDto<AbioticDamage>
		, IComboboxItem
	{
		public AbioticDamageDto(AbioticDamage modelObject)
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
				// DisplayText joins both fields, so it must be announced on either change; while
				// Description is still null, Code "A1" shows as "A1 - ".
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
