/*
 * Wraps a HabitatValue model object as an editable dropdown entry with a required string Code and
 * a required Description. Both setters skip unchanged values. Otherwise they raise DisplayText
 * first, then the part text that mirrors the field, and the field itself last, so combo boxes show
 * edits at once.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class HabitatValueDto:BaseModelDto<HabitatValue>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // Null and null count as equal, so no notification fires when an empty code stays
                // empty.
                if (string.Equals(code, value)) {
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
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        /// <summary>
        /// The base constructor runs with modelObject before MapFromModelObject is called in the
        /// body.
        /// </summary>
        public HabitatValueDto(HabitatValue modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code "H1" with Description "Cavity" gives "H1 - Cavity".
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
