/*
 * Exposes a TreeAssociate entry as a code and description that can be edited and shown in combo
 * boxes. Since the combined label and the single texts are computed, the setters raise their names
 * explicitly whenever the underlying value really changes.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class TreeAssociateDto : BaseModelDto<TreeAssociate>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        public TreeAssociateDto(TreeAssociate modelObject)
            : base(modelObject)
        {
            // Runs after the base constructor has received the model object.
            MapFromModelObject();
        }

        [RequiredLocalized()]
        public string Code
        {
            get => m_Code;
            set
            {
                // Ordinal comparison, so a case-only change still counts as an edit.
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
        /// Code "K" and Description "none" read "K - none".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
