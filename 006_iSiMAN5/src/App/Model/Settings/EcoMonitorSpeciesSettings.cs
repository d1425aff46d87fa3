/*
 * Holds one species entry with an exclusion flag and an optional DC value. Each setter raises a
 * change notification only when the value really changes. Clone creates a new instance and passes
 * it to MapTo together with this one.
 */
using iSiMAN5.App.Model.Base;
using System;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Model.Settings
{
    public class EcoMonitorSpeciesSettings : NotifyPropertyChangedBase
    {
        private string _Species;
        public string Species
        {
            get => _Species;
            set
            {
                // The comparison is ordinal, so a change in case only, such as "oak" to "Oak",
                // still counts as a change and notifies.
                if (string.Equals(_Species, value, StringComparison.Ordinal))
                    return;
                _Species = value;
                OnPropertyChanged();
            }
        }

        private bool _IsExcluded;
        public bool IsExcluded
        {
            get => _IsExcluded;
            set
            {
                if (_IsExcluded == value)
                    return;
                _IsExcluded = value;
                OnPropertyChanged();
            }
        }

        private double? _DC;
        public double? DC
        {
            get => _DC;
            set
            {
                // Nullable equality treats null as equal to null, so clearing an empty value
                // raises nothing, while null against 0 counts as a change.
                if (DC == value)
                    return;
                _DC = value;
                OnPropertyChanged();
            }
        }

        public EcoMonitorSpeciesSettings Clone()
        {
            var clone = new EcoMonitorSpeciesSettings();
            this.MapTo(clone);
            return clone;
        }
    }
}
