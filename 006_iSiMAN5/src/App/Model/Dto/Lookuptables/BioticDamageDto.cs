/*
 * Wraps a BioticDamage record as a drop-down entry with a required code and a required
 * description. The base keeps the record and the constructor then maps it into the fields. Setters
 * drop ordinally equal values; a real change stores the value and announces each combo text
 * computed from it, followed by the property itself.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class BioticDamageDto
		: BaseModelDto<BioticDamage>
		, IComboboxItem
	{
		public BioticDamageDto(BioticDamage modelObject)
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
				// Code is part of both DisplayText and CodeText, so both are refreshed. Code "F3"
				// with Description "fungus" displays as "F3 - fungus".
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
