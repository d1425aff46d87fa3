/*
 * Wraps an EcoValue model object as an editable dropdown entry with an integer Code and a
 * Description. Code carries the required and range attributes. Setters skip unchanged values;
 * otherwise they raise DisplayText, the matching part text and then the property itself. CodeText
 * formats the integer for display.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class EcoValueDto:BaseModelDto<EcoValue>, IIntCodedLookuptableDto, IComboboxItem {


        #region car
        int code;
        [RequiredLocalized]
        [RangeLocalized(2, 5)]
        public int Code {
            get => code;
            set {
                // An int cannot be null, so a plain equality test suffices.
                if (code == value) {
                    return;
                }
                code = value;
                // The combined text is raised first since it is the text a bound dropdown
                // displays.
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
        public EcoValueDto(EcoValue modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code 5 with Description "High" yields "5 - High"; the integer is converted
        /// implicitly during concatenation.
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code.ToString();


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
