using System.Collections.Generic;
using System.Linq;
using CalroNia.Wpf.Tools;
using iSiMAN5.App.Model.Settings;
using Xunit;

namespace iSiMAN5.Tests
{
    // The data jobs' entities (project, levels, UDFs, lookup tables) hold ProjectSettings, whose BitmapImage
    // field cannot be loaded under Mono; the eco monitor's species settings are the part that runs here.
    public class DataTests
    {
        [Fact]
        public void Eco_monitor_species_settings_survive_xml_export_import_and_clone()
        {
            var items = new List<EcoMonitorSpeciesSettings>
            {
                new EcoMonitorSpeciesSettings { Species = "Acer", DC = 0.7 },
                new EcoMonitorSpeciesSettings { Species = "Cornus", IsExcluded = true }
            };
            // As EcoMonitorSpeciesSettingsViewModel.Export and Import write and read the file.
            var back = Serialization.ExtendedXMLDeserialize<List<EcoMonitorSpeciesSettings>>(Serialization.ExtendedXMLSerialize(items));
            Assert.Equal(items.Select(x => (x.Species, x.IsExcluded, x.DC)), back.Select(x => (x.Species, x.IsExcluded, x.DC)));

            var clone = items[0].Clone();
            clone.DC = null;
            Assert.Equal(("Acer", 0.7), (clone.Species, items[0].DC));
        }
    }
}
