/*
 * Holds a TotalResult entry whose code is an integer rather than text and formats it for combo
 * boxes. The code setter announces the label and code text, and the description setter announces
 * the label and description text.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class TotalResultDto : BaseModelDto<TotalResult>, IIntCodedLookuptableDto, IComboboxItem
    {
        private int m_Code;
        private string m_Description;
        public TotalResultDto(TotalResult modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }
        /// <summary>
        /// The setter accepts any int; the range attribute with 2 and 5 is applied separately from
        /// this property's own logic.
        /// </summary>
        [RequiredLocalized()] [RangeLocalized(2,5)]
        public int Code
        {
            get => m_Code;
            set
            {
                // Plain int equality; an unset code stays at 0 until something assigns it.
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
        /// The int is turned into text by the concatenation, so Code 3 with Description "good"
        /// gives "3 - good".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code.ToString();
        public string DescriptionText => this.Description;
    }
}
