/*
 * Wraps a ToolAdvice entry that has only a description, which serves as display text, code text
 * and description text alike.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class ToolAdviceDto : BaseModelDto<ToolAdvice>, IComboboxItem
    {
        private string m_Description;
        public ToolAdviceDto(ToolAdvice modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }

        [RequiredLocalized()]
        public string Description
        {
            get => m_Description;
            set
            {
                if (string.Equals(m_Description, value, StringComparison.Ordinal)) { return; }
                m_Description = value;
                // All three computed texts return Description, so one edit has to announce all of
                // them.
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("CodeText");
                this.OnPropertyChanged("DescriptionText");
                this.OnPropertyChanged();
            }
        }
        public string DisplayText => this.Description;
        public string CodeText => this.Description;
        public string DescriptionText => this.Description;
    }
}
