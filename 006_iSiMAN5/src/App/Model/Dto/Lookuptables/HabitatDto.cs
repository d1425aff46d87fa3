/*
 * Wraps a Habitat model object as an editable dropdown entry with only a required Description.
 * DisplayText, CodeText and DescriptionText all return it, so the one setter refreshes all three
 * whenever the description actually changes.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class HabitatDto:BaseModelDto<Habitat>, IComboboxItem {


        #region car
        string description;
        [RequiredLocalized]
        public string Description {
            get => description;
            set {
                // Returning early keeps repeated assignments of the same text from redrawing bound
                // lists.
                if (string.Equals(description, value)) {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(DisplayText));
                // CodeText mirrors Description, so it must be raised although there is no code.
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public HabitatDto(Habitat modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// An empty or null description leaves the dropdown entry blank, since nothing is added
        /// around it.
        /// </summary>
        public string DisplayText => Description;


        public string CodeText => Description;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
