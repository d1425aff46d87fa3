/*
 * Wraps a Deadwood model object as an editable dropdown entry with an integer Code and a required
 * Description. The range attribute sits on Code. The setters ignore unchanged values and otherwise
 * refresh every derived dropdown text before the property itself, keeping bound combo boxes in
 * step with edits.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class DeadwoodDto:BaseModelDto<Deadwood>, IIntCodedLookuptableDto, IComboboxItem {


        #region car
        int code;
        [RequiredLocalized]
        [RangeLocalized(2, 5)]
        public int Code {
            get => code;
            set {
                // Equal integers return at once, so re-assigning the current code raises no
                // notifications.
                if (code == value) {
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

                // Only DisplayText and DescriptionText read Description, so CodeText is not raised
                // here.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public DeadwoodDto(Deadwood modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code 4 and Description "Dry" give "4 - Dry"; with a null description the result
        /// is "4 - ".
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code.ToString();


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
