/*
 * Wraps a CrownShape model object as an editable dropdown entry with a required string Code and a
 * required Description, and builds the dropdown texts from them. Each setter returns early when
 * the value is unchanged. Otherwise it stores the value and raises notifications for the combined
 * and part texts, then for the property itself, so bound lists refresh.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class CrownShapeDto:BaseModelDto<CrownShape>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // string.Equals compares ordinally and treats two nulls as equal, so a case-only
                // edit counts as a change, while setting null over null raises nothing.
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
        public CrownShapeDto(CrownShape modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code "K1" and Description "Round" give "K1 - Round"; a null part is
        /// concatenated as empty text.
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
