/*
 * Wraps a PathogenDirection model as a bindable combobox entry with a required code and
 * description. The constructor runs the model mapping once. Afterwards each setter keeps the
 * combined DisplayText and the matching CodeText or DescriptionText notified.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PathogenDirectionDto : BaseModelDto<PathogenDirection>, IComboboxItem
    {
        #region Constructor

        public PathogenDirectionDto(PathogenDirection modelObject) : base(modelObject)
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
                // Ordinal comparison, so changing only the case, such as "n" to "N", counts as a
                // change and notifies.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                 _code = value;
                // DisplayText is raised because it is built from Code. DescriptionText is not
                // raised, since it reads only Description.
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
                // Joins both parts, so Code "N" and Description "North" give "N - North". A null
                // part is concatenated as empty text, so a null Code gives " - North".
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
