/*
 * Wraps a ReducedStability model as a combobox item whose code is an integer; the class also
 * implements IIntCodedLookuptableDto. The constructor maps once from the model. The setters keep
 * DisplayText and the matching part text notified, and the integer code is turned into text on
 * each read.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class ReducedStabilityDto : BaseModelDto<ReducedStability>, IIntCodedLookuptableDto, IComboboxItem
    {
        #region Constructor

        public ReducedStabilityDto(ReducedStability modelObject) : base(modelObject)
        {
            MapFromModelObject();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The attributes declare the code as required and within 2 to 5. The int default of 0 lies
        /// outside that range until a value is mapped or set.
        /// </summary>
        private int _code;
        [RequiredLocalized]
        [RangeLocalized(2, 5)]
        public int Code
        {
            get
            {
                return _code;
            }
            set
            {
                // Plain integer equality, so assigning the same code again raises no events.
                if (_code == value)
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

        public string DisplayText
        {
            get
            {
                // Code 3 with Description "Leaning" gives "3 - Leaning". ToString formats with the
                // current culture on every read.
                return Code.ToString() + " - " + Description;
            }
        }

        public string CodeText
        {
            get
            {
                return Code.ToString();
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
