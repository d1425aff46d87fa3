/*
 * Wraps a HealthHazard model object as an editable dropdown entry with a required string Code and
 * a required Description. Each setter compares before storing and raises notifications only on
 * change. DisplayText is refreshed from either field because it concatenates both.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class HealthHazardDto:BaseModelDto<HealthHazard>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // string.Equals is ordinal and null-tolerant, so no separate null check is needed.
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
                // Description feeds DisplayText and DescriptionText but not CodeText, so CodeText
                // is left alone here.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public HealthHazardDto(HealthHazard modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code "2" and Description "Moderate" give "2 - Moderate"; a null code gives " -
        /// Moderate".
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
