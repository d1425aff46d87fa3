/*
 * Wraps a Defoliation model object as an editable dropdown entry with a required string Code and a
 * required Description. Setters compare before storing and raise notifications only on a real
 * change. They refresh DisplayText and the matching part text before the property itself, so
 * dropdowns show the new combination.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class DefoliationDto:BaseModelDto<Defoliation>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // The static string.Equals accepts nulls on either side, so clearing or first
                // setting the code needs no extra check.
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
        public DefoliationDto(Defoliation modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code "D2" with Description "Light" gives "D2 - Light"; both parts are required,
        /// so an empty side shows as a bare separator.
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
