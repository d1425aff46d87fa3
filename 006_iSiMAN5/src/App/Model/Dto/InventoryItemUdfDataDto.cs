/*
 * Wraps one stored value of a user-defined field for an inventory item. It keeps the value as a
 * string and links it to the project field settings it belongs to.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;

    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    public class InventoryItemUdfDataDto : BaseModelDto<InventoryItemUdfData>
    {
        #region "Fields"

        private string _value;

        private ProjectUdfSettingsDto _udfSettings;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="udfData">The InventoryItemUdfData model object to use as a source data.</param>
        /// <param name="udfSettings">The ProjectUdfSettingsDto object which is an owner of the current udf data.</param>
        public InventoryItemUdfDataDto(InventoryItemUdfData udfData, ProjectUdfSettingsDto udfSettings) : base(udfData)
        {
            // The owning settings are assigned before mapping. Unlike WorkDto, the mapping runs
            // even when udfData is null.
            UdfSettings = udfSettings;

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
                // Values of every field type are held as text and compared ordinally, so "1.0" and
                // "1" count as different values.
                if (String.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Gets or sets the UdfSettingsDto property value.
        /// </summary>
        public ProjectUdfSettingsDto UdfSettings
        {
            get { return _udfSettings; }
            set
            {
                // Compared with the static object.Equals, so passing a null owner to a new
                // instance leaves the default null in place and raises no event.
                if (Equals(_udfSettings, value))
                {
                    return;
                }

                _udfSettings = value;
                OnPropertyChanged(nameof(UdfSettings));
            }
        }

        #endregion
    }
}
