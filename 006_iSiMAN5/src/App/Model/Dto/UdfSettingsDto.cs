/*
 * Shared base for the settings of a user-defined field, generic over the stored settings type. It
 * holds a name, a mode and the field's options as UdfOptionDto objects. The constructor maps the
 * settings in and wraps each stored option once. MapToModelObject first lets every option write
 * itself back, then hands the resulting option models to the settings model.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using iSiMAN5.App.Extensions;
    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    /// <summary>
    /// This class implements the DTO attributes for the UdfSettings class.
    /// </summary>
    public class UdfSettingsDto<T> : BaseModelDto<T> where T : UdfSettings
    {
        #region "Fields"

        private string _name;
        private UdfSettings.UdfSettingsModes _mode;

        /// <summary>
        /// Created with the instance and never replaced, so screens bound to UdfOptionsList keep
        /// seeing the same collection.
        /// </summary>
        private ObservableCollection<UdfOptionDto> _udfOptions = new ObservableCollection<UdfOptionDto>();

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="udfSettings">The UdfSettings model object to use as a source data.</param>
        public UdfSettingsDto(T udfSettings) : base(udfSettings)
        {
            MapFromModelObject();

            // The settings are dereferenced here, so a null model throws. Options added to the
            // model later are not picked up.
            udfSettings.UdfOptions.ForEach(x => UdfOptionsList.Add(new UdfOptionDto(x)));
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the Name property value.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the Mode property value.
        /// </summary>
        public UdfSettings.UdfSettingsModes Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        public virtual ObservableCollection<UdfOptionDto> UdfOptionsList
        {
            get { return _udfOptions; }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Maps data from the DTO object to the corresponding Model object.
        /// </summary>
        public new void MapToModelObject()
        {
            // Declared with new rather than override. It runs only when called through a
            // UdfSettingsDto or derived-type reference; through a BaseModelDto reference only the
            // base mapping runs.
            base.MapToModelObject();

            // Map udf options!

            // First invoke MapToModelObject method on the UdfOptionDto elements.
            // After that - map them to the model object.
            this.UdfOptionsList.ForEach(x => x.MapToModelObject());
            var udfOptions = this.UdfOptionsList.Select(x => x.ModelObject).ToList();
            // The list is built only after every option has mapped itself, so Merge receives
            // option models that already hold the edited values.
            ModelObject.UdfOptions.Merge(udfOptions);
        }

        #endregion
    }
}
