/*
 * Carries a ProtectionStatus model's code and description for editing and for display in
 * comboboxes, and both are marked required. The constructor maps from the model once. Each setter
 * raises its own name together with whichever derived texts read it.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class ProtectionStatusDto : BaseModelDto<ProtectionStatus>, IComboboxItem
    {
        #region Constructor

        public ProtectionStatusDto(ProtectionStatus modelObject) : base(modelObject)
        {
            MapFromModelObject();
        }

        #endregion

        #region Properties

        private string _code;
        [RequiredLocalized]
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                // Ordinal comparison, so an unchanged value, or null over null, returns without
                // notifying.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                // Code feeds both DisplayText and CodeText, so both are raised before Code itself.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(Code));
            }
        }

        private string _description;
        [RequiredLocalized]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                // DisplayText is rebuilt from both fields, so a Description change must raise it
                // as well as DescriptionText.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "PS" and Description "Protected" produce "PS - Protected". A null Code
                // produces " - Protected".
                return Code + " - " + Description;
            }
        }

        public string CodeText
        {
            get
            {
                return Code;
            }
        }

        public string DescriptionText
        {
            get
            {
                return Description;
            }
        }

        #endregion
    }
}
