/*
 * Wraps a Bark record as an editable drop-down entry with a required code and description, filled
 * from the record by the constructor after the base call. Each setter skips values that are
 * unchanged under ordinal comparison, then raises notices for the derived combo texts before the
 * property's own name.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class BarkDto
		: BaseModelDto<Bark>
		, IComboboxItem
	{
		public BarkDto(Bark modelObject)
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
				// DisplayText has no field of its own, so it must be raised here. A null Code
				// joins as empty, giving " - " followed by the description.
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
