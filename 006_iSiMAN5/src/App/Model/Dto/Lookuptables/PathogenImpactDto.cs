/*
 * Holds a PathogenImpact model's code and description for editing and combobox display, and both
 * are marked required. Mapping from the model runs once in the constructor. Every effective change
 * to either field re-notifies the texts derived from it.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PathogenImpactDto : BaseModelDto<PathogenImpact>, IComboboxItem
    {
        #region Constructor

        public PathogenImpactDto(PathogenImpact modelObject) : base(modelObject)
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
                // Returns early on an ordinal match, so an unchanged value raises no events; a
                // null to null assignment also counts as unchanged.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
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
                // Description feeds DisplayText and DescriptionText, so both are raised along with
                // Description itself.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "2" with Description "Moderate" yields "2 - Moderate". The separator is
                // always present, even when both parts are null or empty.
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
