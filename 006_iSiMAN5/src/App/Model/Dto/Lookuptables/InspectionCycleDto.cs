/*
 * Wraps an InspectionCycle model object as an editable dropdown entry with a Months count and a
 * required Description. Months carries the required attribute and a minimum-of-one attribute. Only
 * Description feeds the dropdown texts, so only its setter refreshes them.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class InspectionCycleDto:BaseModelDto<InspectionCycle>, IComboboxItem {


        #region months
        int months;
        [RequiredLocalized]
        [MinLocalized(1)]
        public int Months {
            get => months;
            set {
                // Months appears in no dropdown text, so a change raises only Months.
                if(months == value) {
                    return;
                }
                months = value;
                OnPropertyChanged(nameof(Months));
            }
        }
        #endregion months



        #region description
        string description;
        [RequiredLocalized]
        public string Description {
            get => description;
            set {
                if (string.Equals(description, value)) {
                    return;
                }
                description = value;
                // DisplayText, CodeText and DescriptionText all return Description, so each needs
                // a notification.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion description



        #region ctor
        public InspectionCycleDto(InspectionCycle modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion



        #region IComboboxItem
        /// <summary>
        /// Example: Description "Yearly" shows as "Yearly"; the month count is never part of the
        /// shown text.
        /// </summary>
        public string DisplayText => Description;


        public string CodeText => Description;


        public string DescriptionText => Description;
        #endregion IComboboxItem
    }
}
