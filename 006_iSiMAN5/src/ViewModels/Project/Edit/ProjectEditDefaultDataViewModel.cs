/*
 * Holds the choices for where a new project's lookup tables, queries and charts come from. For
 * each of the three, a selection index maps to a Default, Custom or Empty mode, and a path names
 * an XML file. The paths start from the last paths kept in Settings, and the Browse methods let
 * the user pick an .xml file through an open-file dialog. Static validators link each index to its
 * path: in Custom mode, an empty path gives a Required error attached to the path property.
 * ProjectEditViewModel reads the modes and paths directly when it creates the project.
 */
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.ViewModels.Global.Charts;
using iSiMAN5.ViewModels.Global.Queries;

namespace iSiMAN5.ViewModels.Project.Edit
{
    /// <summary>
    /// Created by ProjectEditViewModel only for new projects. It has no Save method, because the
    /// parent reads the modes and paths straight from this object in CreateProject.
    /// </summary>
    public class ProjectEditDefaultDataViewModel : ViewModelBase, IChild<ProjectEditViewModel>
    {
        private ProjectEditViewModel _parent;
        public ProjectEditDefaultDataViewModel(ProjectEditViewModel parent, IDatabase database)
            : base(database)
        {
            Parent = parent;
            // Prefills the three paths with the last used ones from Settings; nothing in this
            // class writes them back to Settings.
            CustomLookuptablePath = Settings.LastCustomLookuptablePath;
            CustomQueriesPath = Settings.LastCustomQueriesPath;
            CustomChartsPath = Settings.LastCustomChartsPath;
        }

        #region Properties

        public ProjectEditViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        private int _lookuptablesSelectionIndex;
        /// <summary>
        /// Shares ValidateLookuptables with CustomLookuptablePath, so the mode and the path are
        /// checked by one rule whichever of the two properties is validated.
        /// </summary>
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateLookuptables")]
        public int LookuptablesSelectionIndex
        {
            get { return _lookuptablesSelectionIndex; }
            set
            {
                if (_lookuptablesSelectionIndex == value) return;
                _lookuptablesSelectionIndex = value;
                // LookuptablesMode is computed from the index and has no setter, so its change
                // must be raised here or bindings on the mode would keep showing the old value.
                OnPropertyChanged("LookuptablesMode");
                OnPropertyChanged("LookuptablesSelectionIndex");
            }
        }

        public DefaultDataFetchMode LookuptablesMode
        {
            get
            {
                // Any index other than 1 or 2, including 0 and negative values, falls back to
                // Default.
                switch (LookuptablesSelectionIndex)
                {
                    case 1:
                        return DefaultDataFetchMode.Custom;
                    case 2:
                        return DefaultDataFetchMode.Empty;
                    default:
                        return DefaultDataFetchMode.Default;
                }
            }
        }

        private string _customLookuptablePath;
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateLookuptables")]
        public string CustomLookuptablePath
        {
            get { return _customLookuptablePath; }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null over null raises no
                // change.
                if (string.Equals(_customLookuptablePath, value)) return;
                _customLookuptablePath = value;
                OnPropertyChanged("CustomLookuptablePath");
            }
        }

        private int _queriesSelectionIndex;
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateQueries")]
        public int QueriesSelectionIndex
        {
            get { return _queriesSelectionIndex; }
            set
            {
                if (_queriesSelectionIndex == value) return;
                _queriesSelectionIndex = value;
                // Same pattern as for lookup tables: the derived QueriesMode is notified together
                // with the index it depends on.
                OnPropertyChanged("QueriesMode");
                OnPropertyChanged("QueriesSelectionIndex");
            }
        }

        public DefaultDataFetchMode QueriesMode
        {
            get
            {
                // Mapping is the same as for lookup tables: 1 gives Custom, 2 gives Empty, and
                // anything else gives Default.
                switch (QueriesSelectionIndex)
                {
                    case 1:
                        return DefaultDataFetchMode.Custom;
                    case 2:
                        return DefaultDataFetchMode.Empty;
                    default:
                        return DefaultDataFetchMode.Default;
                }
            }
        }

        private string _customQueriesPath;
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateQueries")]
        public string CustomQueriesPath
        {
            get { return _customQueriesPath; }
            set
            {
                if (string.Equals(_customQueriesPath, value)) return;
                _customQueriesPath = value;
                OnPropertyChanged("CustomQueriesPath");
            }
        }

        private int _chartsSelectionIndex;
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateCharts")]
        public int ChartsSelectionIndex
        {
            get { return _chartsSelectionIndex; }
            set
            {
                if (_chartsSelectionIndex == value) return;
                _chartsSelectionIndex = value;
                // ChartsMode has no backing field, so this notification is the only way its
                // bindings learn of a change.
                OnPropertyChanged("ChartsMode");
                OnPropertyChanged("ChartsSelectionIndex");
            }
        }

        public DefaultDataFetchMode ChartsMode
        {
            get
            {
                switch (ChartsSelectionIndex)
                {
                    case 1:
                        return DefaultDataFetchMode.Custom;
                    case 2:
                        return DefaultDataFetchMode.Empty;
                    default:
                        return DefaultDataFetchMode.Default;
                }
            }
        }

        private string _customChartsPath;
        [CustomValidation(typeof(ProjectEditDefaultDataViewModel), "ValidateCharts")]
        public string CustomChartsPath
        {
            get { return _customChartsPath; }
            set
            {
                if (string.Equals(_customChartsPath, value)) return;
                _customChartsPath = value;
                OnPropertyChanged("CustomChartsPath");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only a confirmed dialog (ShowDialog returns true) changes the path. Cancelling or
        /// closing returns false or null and keeps the previous path. The filter lists only *.xml
        /// files under a localized label.
        /// </summary>
        public void BrowseLookuptables()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml"
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                CustomLookuptablePath = dlg.FileName;
            }
        }

        /// <summary>
        /// Same flow as BrowseLookuptables, writing into CustomQueriesPath.
        /// </summary>
        public void BrowseQueries()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml"
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                CustomQueriesPath = dlg.FileName;
            }
        }

        /// <summary>
        /// Same flow as BrowseLookuptables, writing into CustomChartsPath.
        /// </summary>
        public void BrowseCharts()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml"
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                CustomChartsPath = dlg.FileName;
            }
        }

        #endregion

        #region Custom Validation

        /// <summary>
        /// Invoked through the CustomValidation attributes on both LookuptablesSelectionIndex and
        /// CustomLookuptablePath. The value argument is ignored, and the instance's current state
        /// is read instead. Example: with index 1 and a null path, LookuptablesMode is Custom and
        /// the path is empty, so a Required result naming CustomLookuptablePath is returned, even
        /// while the index is the property being validated. Every other combination (index 0 or 2,
        /// or any non-empty path) succeeds.
        /// </summary>
        public static ValidationResult ValidateLookuptables(object value, ValidationContext context)
        {
            ProjectEditDefaultDataViewModel instance = context.ObjectInstance as ProjectEditDefaultDataViewModel;

            // If the context holds an object of another type, no check is done and Success is
            // returned.
            if (instance != null)
            {
                if (instance.LookuptablesMode == DefaultDataFetchMode.Custom && string.IsNullOrEmpty(instance.CustomLookuptablePath))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { "CustomLookuptablePath" });
                }

                // Runs whenever the rule holds, so an error that was recorded for the path while
                // the index was being checked is removed once the index leaves Custom or a path is
                // chosen.
                instance.RemoveErrors("CustomLookuptablePath");
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Same rule as ValidateLookuptables, applied to QueriesMode and CustomQueriesPath.
        /// </summary>
        public static ValidationResult ValidateQueries(object value, ValidationContext context)
        {
            ProjectEditDefaultDataViewModel instance = context.ObjectInstance as ProjectEditDefaultDataViewModel;

            if (instance != null)
            {
                if (instance.QueriesMode == DefaultDataFetchMode.Custom && string.IsNullOrEmpty(instance.CustomQueriesPath))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { "CustomQueriesPath" });
                }

                instance.RemoveErrors("CustomQueriesPath");
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Same rule as ValidateLookuptables, applied to ChartsMode and CustomChartsPath.
        /// </summary>
        public static ValidationResult ValidateCharts(object value, ValidationContext context)
        {
            ProjectEditDefaultDataViewModel instance = context.ObjectInstance as ProjectEditDefaultDataViewModel;

            if (instance != null)
            {
                if (instance.ChartsMode == DefaultDataFetchMode.Custom && string.IsNullOrEmpty(instance.CustomChartsPath))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { "CustomChartsPath" });
                }

                instance.RemoveErrors("CustomChartsPath");
            }

            return ValidationResult.Success;
        }
        #endregion
    }
}
