/*
 * Wraps a Longevity model object as an editable dropdown entry with a required string Code and a
 * required Description. Each setter stores a value only when it differs. It then raises the
 * combined display text, the single-part text and the property, so any combo box bound to the
 * entry redraws.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class LongevityDto : BaseModelDto<Longevity>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // string.Equals treats null and null as equal and compares ordinally.
                if(string.Equals(code, value)) {
                    return;
                }
                code = value;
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
                // Description feeds both DisplayText and DescriptionText, so both are raised
                // before Description.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public LongevityDto(Longevity modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion ctor



        #region IComboboxItem
        /// <summary>
        /// Example: Code "3" and Description "Long" give "3 - Long".
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
