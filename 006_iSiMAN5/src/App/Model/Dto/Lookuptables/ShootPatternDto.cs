/*
 * Exposes a ShootPattern model's required code and description as a bindable combobox entry. The
 * constructor maps once from the model. Each setter then notifies its own property and the texts
 * that read it. This file has no using for System, so StringComparison is written fully qualified.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class ShootPatternDto : BaseModelDto<ShootPattern>, IComboboxItem
    {
        #region Constructor

        public ShootPatternDto(ShootPattern modelObject) : base(modelObject)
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
                // Ordinal equality, so a case-only change is treated as a new value.
                if (string.Equals(_code, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                // Code is part of DisplayText and is the whole of CodeText, so both are raised
                // with it.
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
                if (string.Equals(_description, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                // DisplayText and DescriptionText read Description and are raised with it.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "C" and Description "Crowded" give "C - Crowded". A null Description gives
                // "C - ".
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
