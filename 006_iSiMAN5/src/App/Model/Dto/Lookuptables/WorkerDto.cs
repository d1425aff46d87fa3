/*
 * Wraps a Worker record as an editable drop-down entry with one required Name, which supplies the
 * display, code and description texts alike. The constructor lets the base keep the record and
 * then fills the field from it, and every real change to Name is announced for all four
 * properties.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class WorkerDto
		: BaseModelDto<Worker>
		, IComboboxItem
	{
		public WorkerDto(Worker modelObject)
			: 	base(modelObject)
		{
			MapFromModelObject();
		}


		#region Name

		private string name;

		[RequiredLocalized]
		public string Name
		{
			get => name;
			set
			{
				// Ordinal comparison counts a change of letter case as an edit, while two nulls
				// count as equal and raise nothing.
				if (string.Equals(this.name, value, System.StringComparison.Ordinal))
					return;

				this.name = value;
				this.OnPropertyChanged(nameof(DisplayText));
				this.OnPropertyChanged(nameof(CodeText));
				this.OnPropertyChanged(nameof(DescriptionText));
				this.OnPropertyChanged(nameof(Name));
			}
		}
		#endregion


		/// <inheritdoc/>
		public string DisplayText => this.Name;

		/// <inheritdoc/>
		public string CodeText => this.Name;

		/// <inheritdoc/>
		public string DescriptionText => this.Name;
	}

}
