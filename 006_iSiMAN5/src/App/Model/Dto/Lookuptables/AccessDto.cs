/*
 * Wraps an Access record as a drop-down entry whose one required Description serves as display,
 * code and description text at once. The constructor fills the field from the record after the
 * base has taken it.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class AccessDto
		: BaseModelDto<Access>
		, IComboboxItem
	{
		public AccessDto(Access modelObject)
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
				// All three combo texts read Description, so all three are announced before the
				// property itself. A value equal under ordinal comparison raises nothing.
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
