/*
 * Edits one species entry in a child dialog. The form keeps its own copies of Species, IsExcluded
 * and the DC coefficient, and only Ok writes them into Settings, creating a new
 * EcoMonitorSpeciesSettings when none was passed in. The coefficient is held as text in DCString
 * so that the input can be checked as a decimal between 0 and 2. CanOk follows IsValid, so Ok does
 * nothing while the input is invalid.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;
using CalroNia.Wpf.Extensions;
using System.Windows.Markup;

namespace iSiMAN5.ViewModels.Global.EcoMonitor
{
    class SpeciesSettingsEditViewModel : ViewModels.Base.DialogViewModelBase
    {
        #region Constructors

        public SpeciesSettingsEditViewModel()
        {
            Title = LocalizationHelper.GetLocalized("NewSpeciesSettings", true);

            // IsValid comes from the base class, so its change is re-raised as CanOk to keep the
            // Ok action's availability in step with validation.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
            };

            // Validating at construction makes IsValid, and so CanOk, reflect the starting values
            // before anything is typed.
            Validate();
        }

        public SpeciesSettingsEditViewModel(EcoMonitorSpeciesSettings settings) : this()
        {
            Title = LocalizationHelper.GetLocalized("EditSpeciesSettings", true);
            Settings = settings;

            Species = Settings.Species;
            IsExcluded = settings.IsExcluded;
            DC = settings.DC == null ? (decimal?) null : (decimal) settings.DC;

            Validate();
        }
        #endregion Constructors

        #region Properties

        private EcoMonitorSpeciesSettings settings;
        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public EcoMonitorSpeciesSettings Settings
        {
            get { return settings; }
            // Settings stays null for a new entry until Ok creates one. For an edit it is the
            // caller's own object, which Ok changes in place.
            private set
            {
                if (Equals(Settings, value)) return;
                settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        private string species;
        /// <summary>
        /// Gets or sets the species.
        /// </summary>
        /// <value>The species.</value>
        [RequiredLocalized]
        public string Species
        {
            get { return species; }
            set
            {
                if (string.Equals(Species, value)) return;
                species = value;
                OnPropertyChanged(nameof(Species));
            }
        }

        private bool isExcluded;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is excluded.
        /// </summary>
        /// <value><c>true</c> if this instance is excluded; otherwise, <c>false</c>.</value>
        public bool IsExcluded
        {
            get { return isExcluded; }
            set
            {
                if (isExcluded == value) return;
                isExcluded = value;
                OnPropertyChanged(nameof(IsExcluded));
            }
        }

        private string dcString;
        /// <summary>
        /// Gets or sets the dc string.
        /// </summary>
        /// <value>The dc string.</value>
        [Decimal]
        [RangeLocalized(minimum: 0d, maximum: 2d)]
        public string DCString
        {
            get { return dcString; }
            set
            {
                if (string.Equals(DCString, value)) return;
                dcString = value;
                // Changing the text also changes the parsed DC, so both are announced.
                OnPropertyChanged(nameof(DC));
                OnPropertyChanged(nameof(DCString));
            }
        }

        /// <summary>
        /// Gets or sets the dc.
        /// </summary>
        /// <value>The dc.</value>
        [DependsOn(nameof(DCString))]
        public decimal? DC
        {
            // DC is not stored, and each read parses DCString, with null text giving null. Setting
            // DC formats the value into DCString, so the text remains the single source of the
            // coefficient.
            get { return DCString?.TryConvert<decimal?>(); }
            set
            {
                if (System.Nullable.Equals(DC, value)) return;
                DCString = value.HasValue ? value.Value.ToString() : null;
                OnPropertyChanged(nameof(DC));
            }
        }

        #endregion Properties

        #region Action declarations

        public void Ok()
        {
            if (CanOk)
            {
                if (Settings == null)
                {
                    Settings = new EcoMonitorSpeciesSettings();
                }

                Settings.Species = Species;
                Settings.IsExcluded = IsExcluded;
                // DC is cast back to the model's double? type, and a null DC stays null.
                Settings.DC = (double?) DC;

                Controller.CloseDialog(new DialogResult() { Type = DialogResultType.Ok });
            }
        }
        public bool CanOk
        {
            get { return IsValid; }
        }

        #endregion Action declarations


    }
}
