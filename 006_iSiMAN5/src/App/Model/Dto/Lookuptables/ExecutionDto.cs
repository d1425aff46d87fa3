/*
 * Wraps an Execution model object as an editable dropdown entry that holds only a required
 * Description. All three dropdown texts return that description, so its setter raises every one of
 * them along with Description itself.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class ExecutionDto:BaseModelDto<Execution>, IComboboxItem {


        #region car
        string description;
        [RequiredLocalized]
        public string Description {
            get => description;
            set {
                // An unchanged value, null over null included, returns before any notification.
                if (string.Equals(description, value)) {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(DisplayText));
                // CodeText returns Description here, so it has to be refreshed too.
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion car



        #region ctor
        public ExecutionDto(Execution modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// With no code field the entry shows its description alone, e.g. "Felling" stays
        /// "Felling".
        /// </summary>
        public string DisplayText => Description;


        public string CodeText => Description;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
