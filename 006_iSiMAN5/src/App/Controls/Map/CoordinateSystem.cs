/*
 * Describes a coordinate reference system by its EPSG code and display name, and provides a fixed
 * catalogue of European systems. KnownCrs builds the catalogue on first read and caches it. The
 * list is ordered by name, then by code.
 */
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.App.Controls.Map
{
  public class CoordinateSystem {
    private static IEnumerable<CoordinateSystem> _knownCrs;
      public CoordinateSystem() {
      }

    public CoordinateSystem(int epsgCode, string name) {
      EpsgCode = epsgCode;
      Name = name;
    }

    public int EpsgCode { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Joins both parts, so code 25832 with name "UTM 32" gives "UTM 32 (EPSG: 25832)".
    /// </summary>
    public string FullName => $@"{Name} (EPSG: {EpsgCode})";

    public const int WGS84 = 4326;
    public const int SPHERICAL_MERCATOR = 3857;
    public const int UTM32 = 25832;
    public const int GK4BAYERN = 314682;

    public static IEnumerable<CoordinateSystem> KnownCrs {
      get {
        if (_knownCrs == null) {
          _knownCrs = GetKnownCrs();
        }

        return _knownCrs;
      }
    }

    private static IEnumerable<CoordinateSystem> GetKnownCrs() {
      // What gets cached is the deferred OrderBy/ThenBy query, not a list, so the sort runs again
      // each time KnownCrs is enumerated.
      return (new List<CoordinateSystem> {
        new CoordinateSystem(WGS84, "WGS 84"),
        new CoordinateSystem(SPHERICAL_MERCATOR, "Spherical Mercator"), 
        new CoordinateSystem(31466, "Gauß-Krüger 2"),
        new CoordinateSystem(31467, "Gauß-Krüger 3"),
        new CoordinateSystem(31468, "Gauß-Krüger 4"),
        new CoordinateSystem(GK4BAYERN, "Gauß-Krüger 4 Bayern"),
        new CoordinateSystem(31254, "Austria M28 (West)"),
        new CoordinateSystem(31255, "Austria M31 (Central)"),
        new CoordinateSystem(31256, "Austria M34 (East)"),
        new CoordinateSystem(25831, "UTM 31"),
        new CoordinateSystem(UTM32, "UTM 32"),
        new CoordinateSystem(25833, "UTM 33"),
        new CoordinateSystem(25834, "UTM 34"),
      }).OrderBy(x => x.Name).ThenBy(x => x.EpsgCode);
    }
  }
}
