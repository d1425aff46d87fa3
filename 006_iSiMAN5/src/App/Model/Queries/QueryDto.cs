/*
 * Holds a saved query's editable fields as a change-notifying object mapped from a Query model.
 * Each setter compares with the stored value and raises its change event only on a real change, so
 * assigning the same value again stays silent. Members marked XmlIgnore are left out of XML
 * serialization. Such a copy carries only the name, category path, description, distinct flag,
 * query data, SQL, report and chart.
 */
using System;
using System.Xml.Serialization;
using iSiMAN5.App.Model.Base;
using Query = iSiMAN5.Data.Models.Query;


namespace iSiMAN5.App.Model.Queries
{
    public class QueryDto : BaseModelDto<Query>
    {
        private Guid? _projectGuid;
        private string _name;
        private DateTime _lastChange;
        private string _author;
        private string _category;
        private Category _categoryObject;
        private string _description;
        private bool _distinct;
        private string _queryData;
        private string _sql;
        private string _report;
        private string _chart;

        /// <summary>
        /// Passes null to the base and skips mapping, leaving every field at its default.
        /// </summary>
        private QueryDto() : this(null)
        {
        }

        public QueryDto(Query query) : base(query)
        {
            // MapFromModelObject runs only for a non-null query.
            if (query != null) MapFromModelObject();
        }

        [XmlIgnore]
        public Guid? ProjectGuid
        {
            get => _projectGuid;
            set
            {
                // Nullable.Equals treats null and null as equal, so clearing an already empty
                // value raises nothing.
                if (Nullable.Equals(ProjectGuid, value)) return;
                _projectGuid = value;
                OnPropertyChanged(nameof(ProjectGuid));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        [XmlIgnore]
        public DateTime LastChange
        {
            get => _lastChange;
            // The setter is private, so LastChange can be set only from inside this class.
            private set
            {
                // DateTime.Equals compares ticks only, so a value with the same ticks but a
                // different Kind does not count as a change.
                if (DateTime.Equals(_lastChange, value)) return;
                _lastChange = value;
                OnPropertyChanged(nameof(LastChange));
            }
        }
        [XmlIgnore]
        public string Author
        {
            get => _author;
            set
            {
                if (string.Equals(_author, value, StringComparison.Ordinal)) return;
                _author = value;
                OnPropertyChanged(nameof(Author));
            }
        }
        /// <summary>
        /// Category holds the path text and CategoryObject holds the tree node; neither setter
        /// updates the other.
        /// </summary>
        public string Category
        {
            get => _category;
            set
            {
                // Ordinal comparison: "sales" over "Sales" counts as a change, but null over null
                // does not.
                if (string.Equals(_category, value, StringComparison.Ordinal)) return;
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }
        [XmlIgnore]
        public Category CategoryObject
        {
            get => _categoryObject;
            set
            {
                if (Equals(_categoryObject, value)) return;
                _categoryObject = value;
                OnPropertyChanged(nameof(CategoryObject));
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public bool Distinct
        {
            get => _distinct;
            set
            {
                if (_distinct == value) return;
                _distinct = value;
                OnPropertyChanged(nameof(Distinct));
            }
        }
        public string QueryData
        {
            get => _queryData;

            set
            {
                // Compared ordinally as the full text, so any edit to the stored query data raises
                // a change.
                if (string.Equals(_queryData, value, StringComparison.Ordinal)) return;
                _queryData = value;
                OnPropertyChanged(nameof(QueryData));
            }
        }
        public string Sql
        {
            get => _sql;
            set
            {
                if (string.Equals(_sql, value, StringComparison.Ordinal)) return;
                _sql = value;
                OnPropertyChanged(nameof(Sql));
            }
        }
        public string Report
        {
            get => _report;
            set
            {
                if (string.Equals(_report, value, StringComparison.Ordinal)) return;
                _report = value;
                OnPropertyChanged(nameof(Report));
            }
        }
        public string Chart
        {
            get => _chart;
            set
            {
                if (string.Equals(_chart, value, StringComparison.Ordinal)) return;
                _chart = value;
                OnPropertyChanged(nameof(Chart));
            }
        }
    }
}
