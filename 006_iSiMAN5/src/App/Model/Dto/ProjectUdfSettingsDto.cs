/*
 * Adds project-level details to a user-defined field's settings: a code and four switches saying
 * which kinds of inventory item the field applies to, namely trees, tree groups, shrubs or shrub
 * groups. Construction is left to the generic base, which maps the settings and wraps their
 * options before this class's empty constructor body runs.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;

    using iSiMAN5.Data.Models;

    /// <summary>
    /// This class implements the DTO attributes for the ProjectUdfSettings class.
    /// </summary>
    public class ProjectUdfSettingsDto : UdfSettingsDto<ProjectUdfSettings>
    {
        #region "Fields"

        /// <summary>
        /// No initializers, so the code starts null and the four switches start false until mapping
        /// assigns them.
        /// </summary>
        private string _code;
        /// <summary>
        /// The four switches are independent, and these setters accept any combination, including
        /// all false.
        /// </summary>
        private bool _forTree;
        private bool _forTreeGroup;
        private bool _forShrub;
        private bool _forShrubGroup;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="udfSettings">The ProjectUdfSettings model object to use as a source data.</param>
        public ProjectUdfSettingsDto(ProjectUdfSettings udfSettings) : base(udfSettings)
        {
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the Code property value.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                // Ordinal comparison, so changing only the letter case of the code counts as a
                // change and raises PropertyChanged.
                if (String.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Gets or sets the ForTree property value.
        /// </summary>
        public bool ForTree
        {
            get { return _forTree; }
            set
            {
                // Each switch raises PropertyChanged only when it flips; setting true on a switch
                // that is already true does nothing.
                if (_forTree == value)
                {
                    return;
                }

                _forTree = value;
                OnPropertyChanged(nameof(ForTree));
            }
        }

        /// <summary>
        /// Gets or sets the ForTreeGroup property value.
        /// </summary>
        public bool ForTreeGroup
        {
            get { return _forTreeGroup; }
            set
            {
                if (_forTreeGroup == value)
                {
                    return;
                }

                _forTreeGroup = value;
                OnPropertyChanged(nameof(ForTreeGroup));
            }
        }

        /// <summary>
        /// Gets or sets the ForShrub property value.
        /// </summary>
        public bool ForShrub
        {
            get { return _forShrub; }
            set
            {
                if (_forShrub == value)
                {
                    return;
                }

                _forShrub = value;
                OnPropertyChanged(nameof(ForShrub));
            }
        }

        /// <summary>
        /// Gets or sets the ForShrubGroup property value.
        /// </summary>
        public bool ForShrubGroup
        {
            get { return _forShrubGroup; }
            set
            {
                if (_forShrubGroup == value)
                {
                    return;
                }

                _forShrubGroup = value;
                // Raised after the field update, as in every setter here, so a handler reading
                // ForShrubGroup sees the new state.
                OnPropertyChanged(nameof(ForShrubGroup));
            }
        }

        #endregion
    }
}
