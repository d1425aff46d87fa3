/*
 * Holds one elevation sample: a location, its elevation and its resolution, each null until
 * assigned.
 */
namespace Calvobex.GoogleMap.Elevation
{
	public class ElevationResult
	{
		public Calvobex.GoogleMap.GeoData.LatLng Location
		{
			get;
			set;
		}

		public double? Elevation
		{
			get;
			set;
		}

		public double? Resolution
		{
			get;
			set;
		}

		public ElevationResult()
		{
			Location = null;
			Elevation = null;
			Resolution = null;
		}
	}
}
