/*
 * Makes a Vitality entry editable with an integer code and a description and derives the combo box
 * texts from them. Each setter returns early on an unchanged value and otherwise raises the
 * computed texts built from it.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class VitalityDto : BaseModelDto<Vitality>, IIntCodedLookuptableDto, IComboboxItem
    {
        private int m_Code;
        private string m_Description;
        public VitalityDto(Vitality modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }
        /// <summary>
        /// The range attribute takes arguments 2 and 5; nothing in the setter enforces them.
        /// </summary>
        [RequiredLocalized()] [RangeLocalized(2,5)]
        public int Code
        {
            get => m_Code;
            set
            {
                // Int equality; assigning the current code raises nothing.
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
        /// <summary>
        /// Code 2 with Description "high" gives "2 - high".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code.ToString();
        public string DescriptionText => this.Description;
    }
}
