/*
 * Exposes a PathogenLocation model's code, description and optional import location as a bindable
 * combobox entry. The constructor maps from the model once. The code and description setters
 * notify the derived display texts, while ImportLocation stands apart and notifies only itself.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PathogenLocationDto : BaseModelDto<PathogenLocation>, IComboboxItem
    {
        #region Constructor

        public PathogenLocationDto(PathogenLocation modelObject) : base(modelObject)
        {
            MapFromModelObject();
        }

        #endregion

        #region Properties

        private string _code;
        [RequiredLocalized]
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                // Ordinal comparison, so "a" and "A" differ, and a case-only edit is stored and
                // notified.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(Code));
            }
        }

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
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Nullable, so a location can carry no import location at all. Unlike Code and
        /// Description, it declares no validation attribute.
        /// </summary>
        private PathogenLocation.ImportLocations? _importLocation;
        public PathogenLocation.ImportLocations? ImportLocation
        {
            get
            {
                return _importLocation;
            }
            set
            {
                // object.Equals on the nullable enum treats two nulls, or two equal enum values,
                // as unchanged. The comparison reads through the getter, which returns the backing
                // field.
                if (object.Equals(ImportLocation, value))
                {
                    return;
                }

                _importLocation = value;
                OnPropertyChanged(nameof(ImportLocation));
            }
        }

        public string DisplayText
        {
            get
            {
                // Code "S" and Description "Stem" give "S - Stem". ImportLocation is not part of
                // any of the three texts.
                return Code + " - " + Description;
            }
        }

        public string CodeText
        {
            get
            {
                return Code;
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
