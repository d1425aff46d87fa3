/*
 * Holds a StemGrowth entry as a text code plus a description and exposes both as combo box texts.
 * The setters notify the derived labels, because those labels have no setters of their own and a
 * binding would otherwise keep showing the old text.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class StemGrowthDto : BaseModelDto<StemGrowth>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        public StemGrowthDto(StemGrowth modelObject)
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
                // An unchanged value returns early, so no change event fires and the entry is not
                // reported as edited.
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
        /// For example, Code "B" and Description "weak" give "B - weak".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
