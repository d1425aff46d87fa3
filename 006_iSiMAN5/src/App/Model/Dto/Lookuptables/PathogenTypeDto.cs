/*
 * Presents a PathogenType model as a combobox item with a required code and description;
 * PathogenDto builds one of these for the type its model references. The constructor maps once
 * from the model, and each setter keeps DisplayText and its own part text notified.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PathogenTypeDto : BaseModelDto<PathogenType>, IComboboxItem
    {
        #region Constructor

        public PathogenTypeDto(PathogenType modelObject) : base(modelObject)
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
                // An ordinal match returns before any event is raised, so assigning the same text
                // again is silent.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                // DisplayText and CodeText are raised because both are derived from Code.
                // DescriptionText stays silent because it does not read Code.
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
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "F" with Description "Fungus" gives "F - Fungus". A null Description leaves
                // "F - ", since null is concatenated as empty text.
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
