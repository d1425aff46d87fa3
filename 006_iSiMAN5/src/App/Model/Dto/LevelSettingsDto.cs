/*
 * Wraps the stored settings of one level. Its name and depth are mapped in when the DTO is
 * created, and it exposes a collection of LevelUdfSettings models.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;
    using System.Collections.ObjectModel;

    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    /// <summary>
    /// The DTO class representation for the "LevelSettings" business entity (model).
    /// </summary>
    public class LevelSettingsDto : BaseModelDto<LevelSettings>
    {
        #region "Fields"

        private string _name;
        /// <summary>
        /// Field initializers run before the constructor, so Depth is already 1 when mapping runs.
        /// If mapping then assigns 1, no PropertyChanged is raised.
        /// </summary>
        private int _depth = 1;

        /// <summary>
        /// Holds LevelUdfSettings models directly rather than LevelUdfSettingsDto wrappers, and the
        /// constructor does not fill it.
        /// </summary>
        private ObservableCollection<LevelUdfSettings> _udfSettings = new ObservableCollection<LevelUdfSettings>();

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="levelSettings">The LevelSettings model object to use as a source data.</param>
        public LevelSettingsDto(LevelSettings levelSettings) : base(levelSettings)
        {
            MapFromModelObject();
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
        /// Gets or sets the Depth property value.
        /// </summary>
        public int Depth
        {
            get { return _depth; }
            set
            {
                // Plain integer comparison. For example, setting 2 on a level at depth 1 stores it
                // and raises PropertyChanged, and setting 2 again does nothing.
                if (_depth == value)
                {
                    return;
                }

                _depth = value;
                OnPropertyChanged(nameof(Depth));
            }
        }

        /// <summary>
        /// Getter-only, so the same collection instance lives as long as the DTO; callers change
        /// its contents, not the reference.
        /// </summary>
        public virtual ObservableCollection<LevelUdfSettings> UdfSettings
        {
            get { return _udfSettings; }
        }

        #endregion
    }
}
