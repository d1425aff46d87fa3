/*
 * Wraps a Priority model as a combobox item with a required code and description, plus a required,
 * non-negative Months value. Mapping runs once from the constructor. The code and description
 * setters re-notify the combined texts, while Months notifies only itself because no display text
 * reads it.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PriorityDto : BaseModelDto<Priority>, IComboboxItem
    {
        #region Constructor

        public PriorityDto(Priority modelObject) : base(modelObject)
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
                // Ordinal equality short-circuits unchanged values, including null replaced by
                // null.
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
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// The attributes declare Months as required with a minimum of 0. It is a decimal, so
        /// fractional months can be held.
        /// </summary>
        private decimal _months;
        [RequiredLocalized]
        [MinLocalized(0)]
        public decimal Months
        {
            get
            {
                return _months;
            }
            set
            {
                // decimal.Equals compares by value, so 6.0 and 6.00 count as equal. The stored
                // scale is then kept and no event is raised.
                if (decimal.Equals(_months, value))
                {
                    return;
                }

                _months = value;
                OnPropertyChanged(nameof(Months));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "P1" and Description "Urgent" give "P1 - Urgent". Months never appears in
                // the shown text.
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
