/*
 * Wraps a WorkLimitations entry that has only a description, so that one value stands in for the
 * code, the description and the label.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class WorkLimitationsDto : BaseModelDto<WorkLimitations>, IComboboxItem
    {
        private string m_Description;
        public WorkLimitationsDto(WorkLimitations modelObject)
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
                // Ordinal comparison, so a case-only change still counts as an edit.
                if (string.Equals(m_Description, value, StringComparison.Ordinal)) { return; }
                m_Description = value;
                // Every computed text returns Description, so all three must be raised on each
                // edit.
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
