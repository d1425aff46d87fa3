/*
 * Wraps an Owner model object as an editable entry holding a required name plus optional address,
 * phone, email and comment fields. Only Name feeds the dropdown texts. Its setter therefore
 * refreshes all three texts, while the other setters raise just their own property. Every setter
 * skips unchanged values, comparing with the null-tolerant static string.Equals.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.App.Model.Dto.Lookuptables {
    public class OwnerDto:BaseModelDto<Owner>, IComboboxItem {


        #region car
        /// <summary>
        /// Name is the only field with the required attribute; the contact fields below may stay
        /// null.
        /// </summary>
        string name;
        [RequiredLocalized]
        public string Name {
            get => name;
            set {
                // Returning early avoids redrawing owner dropdowns when the same name is assigned
                // again.
                if (string.Equals(name, value)) {
                    return;
                }
                name = value;
                // DisplayText, CodeText and DescriptionText all return Name, so a rename must
                // notify all three for bound lists to show it.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Name));
            }
        }



        /// <summary>
        /// Street, Town, Zip, Tel1, Tel2, Email and Comments carry no validation attribute and
        /// appear in no dropdown text, so each setter raises only its own name.
        /// </summary>
        string street;
        public string Street {
            get => street;
            set {
                if (string.Equals(street, value)) {
                    return;
                }
                street = value;
                OnPropertyChanged(nameof(Street));
            }
        }



        string town;
        public string Town {
            get => town;
            set {
                if (string.Equals(town, value)) {
                    return;
                }
                town = value;
                OnPropertyChanged(nameof(Town));
            }
        }



        string zip;
        public string Zip {
            get => zip;
            set {
                // Zip is held as a string, so leading zeros and letters are kept exactly as typed.
                if (string.Equals(zip, value)) {
                    return;
                }
                zip = value;
                OnPropertyChanged(nameof(Zip));
            }
        }




        string tel1;
        public string Tel1 {
            get => tel1;
            set {
                if (string.Equals(tel1, value)) {
                    return;
                }
                tel1 = value;
                OnPropertyChanged(nameof(Tel1));
            }
        }



        string tel2;
        public string Tel2 {
            get => tel2;
            set {
                if (string.Equals(tel2, value)) {
                    return;
                }
                tel2 = value;
                OnPropertyChanged(nameof(Tel2));
            }
        }



        string email;
        public string Email {
            get => email;
            set {
                if (string.Equals(email, value)) {
                    return;
                }
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }



        string comments;
        public string Comments {
            get => comments;
            set {
                if (string.Equals(comments, value)) {
                    return;
                }
                comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }
        #endregion car



        #region ctor
        /// <summary>
        /// The base constructor runs with modelObject before MapFromModelObject is called in the
        /// body.
        /// </summary>
        public OwnerDto(Owner modelObject) : base(modelObject) {
            MapFromModelObject();
        }
        #endregion ctor

        #region IComboboxItem
        /// <summary>
        /// An owner is shown by name alone, e.g. "City Parks" stays "City Parks"; a null Name gives
        /// a null text because nothing is concatenated.
        /// </summary>
        public string DisplayText => Name;


        public string CodeText => Name;


        public string DescriptionText => Name;
        #endregion IComboboxItem
    }
}
