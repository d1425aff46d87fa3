/*
 * Makes a SurfaceSealing entry editable through a code and a description, and derives display,
 * code and description texts for combo boxes. The setters compare ordinally and, on a real change,
 * announce the derived texts that read the edited value.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class SurfaceSealingDto : BaseModelDto<SurfaceSealing>, IComboboxItem
    {
        private string m_Code;
        private string m_Description;
        public SurfaceSealingDto(SurfaceSealing modelObject)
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
                // Ordinal equality means "abc" and "ABC" differ, so changing only the case still
                // raises notifications.
                if (string.Equals(m_Code, value, StringComparison.Ordinal)) { return; }
                m_Code = value;
                // DisplayText reads Code, so it has to be announced here alongside CodeText.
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
        /// With Code "1" and Description "open" this yields "1 - open".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.Description;
        public string CodeText => this.Code;
        public string DescriptionText => this.Description;
    }
}
