/*
 * Wraps a Contractor record as an editable entry. Only Name is required, and Name alone supplies
 * the display, code and description texts for drop-down lists. The constructor lets the base keep
 * the record and then maps the record's values into all the fields. Every setter skips values that
 * are equal under ordinal comparison. Name also re-announces the three combo texts, while the
 * address, contact and note fields announce only themselves, because nothing else reads them.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;


namespace iSiMAN5.App.Model.Dto.Lookuptables
{
	public class ContractorDto
		: BaseModelDto<Contractor>
		, IComboboxItem
	{
		public ContractorDto(Contractor modelObject)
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
				// Two nulls compare as equal here, so clearing an already empty name raises
				// nothing. A change in letter case, however, counts as an edit.
				if (string.Equals(this.name, value, System.StringComparison.Ordinal))
					return;

				this.name = value;
				// All three combo texts return Name, so each must be raised or a bound drop-down
				// keeps the old label.
				this.OnPropertyChanged(nameof(DisplayText));
				this.OnPropertyChanged(nameof(CodeText));
				this.OnPropertyChanged(nameof(DescriptionText));
				this.OnPropertyChanged(nameof(Name));
			}
		}
		#endregion

		#region Street

		/// <summary>
		/// From here on, the fields carry no required mark, so they may stay null or empty without
		/// failing validation.
		/// </summary>
		private string street;

		public string Street
		{
			get => street;
			set
			{
				// No combo text depends on Street, so only its own name is raised.
				if (string.Equals(this.street, value, System.StringComparison.Ordinal))
					return;

				this.street = value;
				this.OnPropertyChanged(nameof(Street));
			}
		}
		#endregion

		#region Town

		private string town;

		public string Town
		{
			get => town;
			set
			{
				if (string.Equals(this.town, value, System.StringComparison.Ordinal))
					return;

				this.town = value;
				this.OnPropertyChanged(nameof(Town));
			}
		}
		#endregion

		#region Zip

		/// <summary>
		/// Zip is stored as text, so leading zeros and letters survive unchanged.
		/// </summary>
		private string zip;

		public string Zip
		{
			get => zip;
			set
			{
				if (string.Equals(this.zip, value, System.StringComparison.Ordinal))
					return;

				this.zip = value;
				this.OnPropertyChanged(nameof(Zip));
			}
		}
		#endregion

		#region OwnerName

		private string ownerName;

		public string OwnerName
		{
			get => ownerName;
			set
			{
				if (string.Equals(this.ownerName, value, System.StringComparison.Ordinal))
					return;

				this.ownerName = value;
				this.OnPropertyChanged(nameof(OwnerName));
			}
		}
		#endregion

		#region RepresentativeName

		private string representativeName;

		public string RepresentativeName
		{
			get => representativeName;
			set
			{
				if (string.Equals(this.representativeName, value, System.StringComparison.Ordinal))
					return;

				this.representativeName = value;
				this.OnPropertyChanged(nameof(RepresentativeName));
			}
		}
		#endregion

		#region TelOffice

		/// <summary>
		/// Phone and fax values are plain strings, and this class applies no format check to them.
		/// </summary>
		private string telOffice;

		public string TelOffice
		{
			get => telOffice;
			set
			{
				if (string.Equals(this.telOffice, value, System.StringComparison.Ordinal))
					return;

				this.telOffice = value;
				this.OnPropertyChanged(nameof(TelOffice));
			}
		}
		#endregion

		#region TelMobile

		private string telMobile;

		public string TelMobile
		{
			get => telMobile;
			set
			{
				if (string.Equals(this.telMobile, value, System.StringComparison.Ordinal))
					return;

				this.telMobile = value;
				this.OnPropertyChanged(nameof(TelMobile));
			}
		}
		#endregion

		#region TelPrivate

		private string telPrivate;

		public string TelPrivate
		{
			get => telPrivate;
			set
			{
				if (string.Equals(this.telPrivate, value, System.StringComparison.Ordinal))
					return;

				this.telPrivate = value;
				this.OnPropertyChanged(nameof(TelPrivate));
			}
		}
		#endregion

		#region Fax

		private string fax;

		public string Fax
		{
			get => fax;
			set
			{
				if (string.Equals(this.fax, value, System.StringComparison.Ordinal))
					return;

				this.fax = value;
				this.OnPropertyChanged(nameof(Fax));
			}
		}
		#endregion

		#region Email1

		private string email1;

		public string Email1
		{
			get => email1;
			set
			{
				// Email1 and Email2 are independent strings with no format validation in this
				// class; either may be empty.
				if (string.Equals(this.email1, value, System.StringComparison.Ordinal))
					return;

				this.email1 = value;
				this.OnPropertyChanged(nameof(Email1));
			}
		}
		#endregion

		#region Email2

		private string email2;

		public string Email2
		{
			get => email2;
			set
			{
				if (string.Equals(this.email2, value, System.StringComparison.Ordinal))
					return;

				this.email2 = value;
				this.OnPropertyChanged(nameof(Email2));
			}
		}
		#endregion

		#region Website

		private string website;

		public string Website
		{
			get => website;
			set
			{
				// Website is a plain optional string that is compared and stored like the other
				// contact fields.
				if (string.Equals(this.website, value, System.StringComparison.Ordinal))
					return;

				this.website = value;
				this.OnPropertyChanged(nameof(Website));
			}
		}
		#endregion

		#region Comments

		private string comments;

		public string Comments
		{
			get => comments;
			set
			{
				// Comments is free text compared ordinally, so even a change to whitespace counts
				// as an edit and raises a notice.
				if (string.Equals(this.comments, value, System.StringComparison.Ordinal))
					return;

				this.comments = value;
				this.OnPropertyChanged(nameof(Comments));
			}
		}
		#endregion

		#region CnCode

		private string cnCode;

		public string CnCode
		{
			get => cnCode;
			set
			{
				// CnCode is optional text that does not feed any of the combo texts, so only its
				// own notice fires.
				if (string.Equals(this.cnCode, value, System.StringComparison.Ordinal))
					return;

				this.cnCode = value;
				this.OnPropertyChanged(nameof(CnCode));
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
