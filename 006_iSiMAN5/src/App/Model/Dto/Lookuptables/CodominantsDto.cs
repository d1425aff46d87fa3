/*
 * Wraps a Codominants record as a drop-down entry whose code is an int rather than text, and also
 * implements IIntCodedLookuptableDto. The constructor fills the fields from the record after the
 * base call. Setters skip unchanged values and announce the combo texts built from the changed
 * field.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class CodominantsDto
		: BaseModelDto<Codominants>
		, IIntCodedLookuptableDto
		, IComboboxItem
	{
		public CodominantsDto(Codominants modelObject)
			: 	base(modelObject)
		{
			MapFromModelObject();
		}

		#region Code

		private int code;

		/// <summary>
		/// Code is a value type, so it is never null and is compared with == instead of ordinal
		/// string equality; its declared bounds are 2 and 5.
		/// </summary>
		[RequiredLocalized, RangeLocalized(2, 5)]
		public int Code
		{
			get => code;
			set
			{
				if (this.code == value)
					return;

				this.code = value;
				// The number is turned into text for the combo. Code 3 with Description "x" gives
				// DisplayText "3 - x", and ToString gives CodeText "3".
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
		public string CodeText => this.Code.ToString();

		/// <inheritdoc/>
		public string DescriptionText => this.Description;
	}

}
