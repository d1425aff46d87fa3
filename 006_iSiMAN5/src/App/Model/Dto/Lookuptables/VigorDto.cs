/*
 * Holds a Vigor entry with an integer code and a text description, formatted for combo boxes.
 * Changing the code refreshes the label and code text, and changing the description refreshes the
 * label and description text.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class VigorDto : BaseModelDto<Vigor>, IIntCodedLookuptableDto, IComboboxItem
    {
        private int m_Code;
        private string m_Description;
        public VigorDto(Vigor modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }
        /// <summary>
        /// These attributes are the only limit on the code; the setter itself stores any int.
        /// </summary>
        [RequiredLocalized()] [RangeLocalized(2,5)]
        public int Code
        {
            get => m_Code;
            set
            {
                // The code starts at 0 until something sets it, so an unmapped entry shows "0 - ".
                if (m_Code == value) { return; }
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
        public string DisplayText => this.Code + " - " + this.Description;
        /// <summary>
        /// CodeText uses ToString, so 4 becomes "4".
        /// </summary>
        public string CodeText => this.Code.ToString();
        public string DescriptionText => this.Description;
    }
}
