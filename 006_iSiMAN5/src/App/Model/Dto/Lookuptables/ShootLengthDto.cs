/*
 * Wraps a ShootLength model as a combobox entry that has only a required description and no code.
 * The constructor maps once from the model. Since every shown text reads Description, its setter
 * raises all of them.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class ShootLengthDto : BaseModelDto<ShootLength>, IComboboxItem
    {
        #region Constructor

        public ShootLengthDto(ShootLength modelObject) : base(modelObject)
        {
            MapFromModelObject();
        }

        #endregion

        #region Properties

        private string _description;
        [RequiredLocalized]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Ordinal comparison, so an identical value, or null over null, raises nothing.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// DisplayText, CodeText and DescriptionText all return Description unchanged. A
        /// description "Short" therefore appears as "Short" in every column, with no " - "
        /// separator.
        /// </summary>
        public string DisplayText
        {
            get
            {
                return Description;
            }
        }

        public string CodeText
        {
            get
            {
                return Description;
            }
        }

        public string DescriptionText
        {
            get
            {
                return Description;
            }
        }

        #endregion
    }
}
