/*
 * Wraps a DamageDegree model object as an editable dropdown entry with an integer Code and a
 * Description. Code carries the required and range attributes, and Description is required. Both
 * setters skip unchanged values; otherwise they raise DisplayText and the matching part text
 * before the property's own notification.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class DamageDegreeDto:BaseModelDto<DamageDegree>, IIntCodedLookuptableDto, IComboboxItem {


        #region car
        int code;
        [RequiredLocalized]
        [RangeLocalized(2, 5)]
        public int Code {
            get => code;
            set {
                // Integer comparison needs no null handling; the field holds 0 until a value is
                // assigned.
                if (code == value) {
                    return;
                }
                code = value;
                // DisplayText concatenates Code with Description, so any code change must refresh
                // it as well as CodeText.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(Code));
            }
        }



        string description;
        [RequiredLocalized]
        public string Description {
            get => description;
            set {
                if (string.Equals(description, value)) {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public DamageDegreeDto(DamageDegree modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        public string DisplayText => Code + " - " + Description;


        /// <summary>
        /// The code is turned into text with ToString, so code 3 gives "3", and DisplayText reads
        /// "3 - " followed by the description.
        /// </summary>
        public string CodeText => Code.ToString();


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
