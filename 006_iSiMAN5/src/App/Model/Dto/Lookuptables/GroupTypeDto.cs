/*
 * Wraps a GroupType model object as an editable dropdown entry with a required string Code and a
 * required Description. The setters store a new value only when it differs. They then raise the
 * combined DisplayText and the part text derived from that field before the field's own
 * notification.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class GroupTypeDto:BaseModelDto<GroupType>, IComboboxItem {


        #region car
        string code;
        [RequiredLocalized]
        public string Code {
            get => code;
            set {
                // Ordinal comparison: "a" and "A" differ and cause notifications.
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
        public GroupTypeDto(GroupType modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Code "G" and Description "Row" produce "G - Row".
        /// </summary>
        public string DisplayText => Code + " - " + Description;


        public string CodeText => Code;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
