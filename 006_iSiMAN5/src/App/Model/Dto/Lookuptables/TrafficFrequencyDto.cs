/*
 * Turns a TrafficFrequency record into an editable code and description pair for pick lists. On
 * each real edit the setters raise change events for the dependent "code - description" label and
 * for the matching single text, so controls bound to either refresh.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class TrafficFrequencyDto : BaseModelDto<TrafficFrequency>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        public TrafficFrequencyDto(TrafficFrequency modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }

        [RequiredLocalized()]
        public string Code
        {
            get => m_Code;
            set
            {
                // Returning early on an equal value avoids change events that would mark the entry
                // as edited for nothing.
                if (string.Equals(m_Code, value, StringComparison.Ordinal)) { return; }
                m_Code = value;
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("CodeText");
                this.OnPropertyChanged();
            }
        }
        [RequiredLocalized()]
        public string Description
        {
            get => m_Description;
            set
            {
                if (string.Equals(m_Description, value, StringComparison.Ordinal)) { return; }
                m_Description = value;
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("DescriptionText");
                this.OnPropertyChanged();
            }
        }
        /// <summary>
        /// Code "H" with Description "daily" gives "H - daily"; a null Code gives " - daily".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
