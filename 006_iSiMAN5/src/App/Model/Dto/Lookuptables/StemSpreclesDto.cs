/*
 * Presents a StemSprecles record as a code and description pair for selection lists. Editing
 * either value raises change events for the label built from it, so any control showing "code -
 * description" stays current after an edit.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class StemSpreclesDto : BaseModelDto<StemSprecles>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        /// <summary>
        /// The model object goes to the base class first, and MapFromModelObject runs only after
        /// that.
        /// </summary>
        public StemSpreclesDto(StemSprecles modelObject)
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
                if (string.Equals(m_Code, value, StringComparison.Ordinal)) { return; }
                m_Code = value;
                // These names must match the computed properties below exactly, or the bound
                // labels will not refresh.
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
        /// Code "C" with Description "none" reads "C - none"; two nulls read " - ".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
