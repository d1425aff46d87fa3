/*
 * Editable, change-notifying copy of a stored chart record. The constructor binds it to a Chart
 * entity and copies that entity's values in through the base mapping, and edits go back through
 * MapToModelObject or CreateModelObject. Every setter skips equal values (strings compared
 * ordinally) and otherwise raises PropertyChanged.
 */
using iSiMAN5.App.Model.Base;
using iSiMAN5.Data.Models;
using System;
using System.Xml.Serialization;

namespace iSiMAN5.App.Model.Charts
{
	public class ChartDto : BaseModelDto<Chart>
	{
		/// <summary>
		/// Binds to no entity, so nothing is mapped and ModelObject stays null until a later
		/// UpdateModel or MapToModelObject call.
		/// </summary>
		public ChartDto() : this(null)
		{
		}

		public ChartDto(Chart chart) : base(chart)
		{
			if (chart != null)
			{
				MapFromModelObject();
			}
		}

		/// <summary>
		/// ProjectGuid, LastChange and Author are left out of XML serialization, while Name,
		/// Description and ChartData are written.
		/// </summary>
		[XmlIgnore]
		public Guid ProjectGuid { get { return _projectGuid; } set { if (_projectGuid == value) return; _projectGuid = value; OnPropertyChanged(nameof(ProjectGuid)); } }
		public string Name { get { return _name; } set { if (string.Equals(_name, value, StringComparison.Ordinal)) return; _name = value; OnPropertyChanged(nameof(Name)); } }
		[XmlIgnore]
		public DateTime LastChange { get { return _lastChange; } private set { if (DateTime.Equals(_lastChange, value)) return; _lastChange = value; OnPropertyChanged(nameof(LastChange)); } }
		[XmlIgnore]
		public string Author { get { return _author; } set { if (string.Equals(_author, value, StringComparison.Ordinal)) return; _author = value; OnPropertyChanged(nameof(Author)); } }
		public string Description { get { return _description; } set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; OnPropertyChanged(nameof(Description)); } }
		public string ChartData { get { return _chartData; } set { if (string.Equals(_chartData, value, StringComparison.Ordinal)) return; _chartData = value; OnPropertyChanged(nameof(ChartData)); } }

		private Guid _projectGuid;
		private string _name;
		private DateTime _lastChange;
		private string _author;
		private string _description;
		private string _chartData;
	}
}
