/*
 * Wraps a Pathogen model as an editable, bindable combobox entry whose shown text follows the
 * global BotanicalNames setting. The constructor maps from the model, which also builds a nested
 * PathogenTypeDto. It then subscribes to Program.Settings, so a later switch of that setting
 * re-notifies DisplayText, CodeText and DescriptionText. Both name setters raise change events for
 * all three too, since all three resolve to one of the two names.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;
using System.ComponentModel;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PathogenDto : BaseModelDto<Pathogen>, IComboboxItem
    {
        #region Constructor

        public PathogenDto(Pathogen modelObject) : base(modelObject)
        {
            MapFromModelObject();

            // The weak-event manager keeps Program.Settings from holding this object alive.
            // Passing string.Empty subscribes to every property change, and
            // Settings_PropertyChanged then filters for BotanicalNames.
            PropertyChangedEventManager.AddHandler(Program.Settings, Settings_PropertyChanged, string.Empty);
        }

        #endregion

        #region Properties

        private Guid? _pathogenTypeGuid;
        public Guid? PathogenTypeGuid
        {
            get
            {
                return _pathogenTypeGuid;
            }
            set
            {
                // Compares the boxed nullables through object.Equals, so assigning null over null
                // counts as unchanged and raises nothing.
                if (object.Equals(PathogenTypeGuid, value))
                {
                    return;
                }

                _pathogenTypeGuid = value;
                OnPropertyChanged(nameof(PathogenTypeGuid));
            }
        }

        private string _scientificName;
        [RequiredLocalized]
        public string ScientificName
        {
            get
            {
                return _scientificName;
            }
            set
            {
                if (string.Equals(_scientificName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _scientificName = value;
                // The derived texts are raised together with ScientificName, because DisplayText
                // returns this name whenever BotanicalNames is on.
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(ScientificName));
            }
        }

        private string _localizedName;
        [RequiredLocalized]
        public string LocalizedName
        {
            get
            {
                return _localizedName;
            }
            set
            {
                if (string.Equals(_localizedName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _localizedName = value;
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(LocalizedName));
            }
        }

        public string DisplayText
        {
            get
            {
                // With BotanicalNames off the localized name is shown. For example, ScientificName
                // "Aa" and LocalizedName "Bb" give "Bb", and turning the setting on gives "Aa"
                // without touching either field.
                if (!Program.Settings.BotanicalNames)
                {
                    return LocalizedName;
                }
                else
                {
                    return ScientificName;
                }
            }
        }

        /// <summary>
        /// CodeText and DescriptionText both mirror DisplayText, so the code, description and
        /// display columns all show the same name.
        /// </summary>
        public string CodeText
        {
            get
            {
                return DisplayText;
            }
        }

        public string DescriptionText
        {
            get
            {
                return DisplayText;
            }
        }

        private PathogenTypeDto _pathogenTypeDto;
        public virtual PathogenTypeDto PathogenTypeDto
        {
            get
            {
                return _pathogenTypeDto;
            }
            set
            {
                if (object.Equals(_pathogenTypeDto, value))
                {
                    return;
                }

                _pathogenTypeDto = value;
                OnPropertyChanged(nameof(PathogenTypeDto));
            }
        }

        #endregion

        #region Methods

        public override void MapFromModelObject()
        {
            base.MapFromModelObject();

            if (ModelObject != null)
            {
                // The nested DTO is replaced only when the model carries a PathogenType. If that
                // is null, any PathogenTypeDto already set stays as it was.
                if (ModelObject.PathogenType != null)
                {
                    PathogenTypeDto = new PathogenTypeDto(ModelObject.PathogenType);
                }
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The derived texts are raised here, because the setting changes which name they return
            // without changing either stored name.
            if (e.PropertyName == nameof(Program.Settings.BotanicalNames))
            {
                OnPropertyChanged(nameof(DisplayText));
                OnPropertyChanged(nameof(CodeText));
                OnPropertyChanged(nameof(DescriptionText));
            }
        }

        #endregion
    }
}
