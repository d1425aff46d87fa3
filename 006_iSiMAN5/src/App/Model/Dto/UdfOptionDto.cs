/*
 * Wraps one stored option of a user-defined field as an editable string value. The value is mapped
 * in once at construction, and the mapping runs even when the option passed is null.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;

    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    public class UdfOptionDto : BaseModelDto<UdfOption>
    {
        #region "Fields"

        private string _value;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="udfOption">The UdfOption model object to use as a source data.</param>
        public UdfOptionDto(UdfOption udfOption) : base(udfOption)
        {
            MapFromModelObject();
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the Value property value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                // Ordinal comparison, so renaming an option only in letter case still counts as a
                // change and raises PropertyChanged.
                if (String.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        #endregion
    }
}
