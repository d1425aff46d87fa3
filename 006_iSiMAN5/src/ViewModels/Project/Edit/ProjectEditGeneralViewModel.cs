/*
 * Backs the general page of the project edit dialog: name, code, description, elevation, comments,
 * state and county. The constructor copies values from the parent's ProjectDto, the user edits
 * them here, and Save copies them back. Pressing Enter hands off to the parent's Save. Elevation
 * is kept as text so the field can hold input that is not a number, and an int view is derived
 * from it.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Project.Edit
{
	internal class ProjectEditGeneralViewModel : ViewModelBase, IChild<ProjectEditViewModel>
	{
		private ProjectEditViewModel _parent;
		private string _name;
		private string _code;
		private string _description;
		private string _elevationString;
		private string _comments;
		private string _state;
		private string _county;

		public ProjectEditGeneralViewModel(ProjectEditViewModel parent, IDatabase database)
			: base(database)
		{
			Parent = parent;

			Parent.ProjectDto.MapTo(this);
			// Validation runs once after loading, so the loaded values, such as an empty required
			// Name, are checked before any edit.
			ValidateAsync();
		}

		public ProjectEditViewModel Parent
		{
			get => _parent;
			private set
			{
				if (Equals(_parent, value))
					return;

				_parent = value;
				OnPropertyChanged();
			}
		}

		[RequiredLocalized]
		public string Name
		{
			get => _name;
			set
			{
				if (string.Equals(_name, value, StringComparison.Ordinal))
					return;

				_name = value;
				OnPropertyChanged();
			}
		}

		public string Code
		{
			get => _code;
			set
			{
				if (string.Equals(_code, value, StringComparison.Ordinal))
					return;

				_code = value;
				OnPropertyChanged();
			}
		}

		public string Description
		{
			get => _description;
			set
			{
				if (string.Equals(_description, value, StringComparison.Ordinal))
					return;

				_description = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The text is stored as typed, and the Int rule flags text that is not an integer.
		/// </summary>
		[Int]
		public string ElevationString
		{
			get => _elevationString;
			set
			{
				if (string.Equals(_elevationString, value, StringComparison.Ordinal))
					return;

				_elevationString = value;
				// Elevation is computed from this string, so its change is raised together with
				// the text change.
				OnPropertyChanged(nameof(Elevation));
				OnPropertyChanged();
			}
		}

		public int? Elevation
		{
			// Parsed on every read, for example "120" gives 120; no separate number is stored.
			get => ElevationString.TryConvert<int?>();
			set
			{
				if (Equals(Elevation, value))
					return;

				// Writes go through the text, so null clears it and 120 becomes "120".
				ElevationString = value?.ToString();
				OnPropertyChanged();
			}
		}

		public string Comments
		{
			get => _comments;
			set
			{
				if (string.Equals(_comments, value, StringComparison.Ordinal))
					return;

				_comments = value;
				OnPropertyChanged();
			}
		}

		public string State
		{
			get => _state;
			set
			{
				if (string.Equals(_state, value, StringComparison.Ordinal))
					return;

				_state = value;
				OnPropertyChanged();
			}
		}

		public string County
		{
			get => _county;
			set
			{
				if (string.Equals(_county, value, StringComparison.Ordinal))
					return;

				_county = value;
				OnPropertyChanged();
			}
		}

		public void Save()
		{
			this.MapTo(Parent.ProjectDto);
		}

		public void EnterPressed()
		{
			// Enter saves through the parent, not just through this page's own Save.
			Parent.Save();
		}
	}
}
