/*
 * Wraps a StemFlux model object as an editable entry with a text code and a description, and
 * builds the combined label shown in pick lists. Each setter ignores a value equal to the current
 * one and otherwise announces the computed labels that read it, so bound controls refresh.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class StemFluxDto : BaseModelDto<StemFlux>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        public StemFluxDto(StemFlux modelObject)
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
                // The comparison is ordinal, so a change of letter case alone counts as a change,
                // while null replaced by null counts as equal and raises nothing.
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
        /// A null part concatenates as empty, so Code "A" with no Description gives "A - ".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
