namespace Calvobex.GoogleMap.Features.Markers.Pins
{
    /// <summary>
    /// Defines a pin containing a text.
    /// </summary>
    public class Pin1 : Marker
    {
        public Pin1(double lat, double lng, string text, string description) : base((EFeatureType)ResourceTable.GetInt(20), lat, lng, text, description)
        {
        }
    }

    /// <summary>
    /// Defines a pin containing a text.
    /// </summary>
    public class Pin2 : Marker
    {
        public Pin2(double lat, double lng, string text, string description) : base((EFeatureType)ResourceTable.GetInt(34), lat, lng, text, description)
        {
        }
    }

    /// <summary>
    /// Defines a pin containing a text.
    /// </summary>
    public class Pin3 : Marker
    {
        public Pin3(double lat, double lng, string text, string description) : base((EFeatureType)ResourceTable.GetInt(17), lat, lng, text, description)
        {
        }
    }

    /// <summary>
    /// Defines a pin containing a text.
    /// </summary>
    public class Pin4 : Marker
    {
        public Pin4(double lat, double lng, string text, string description) : base((EFeatureType)ResourceTable.GetInt(15), lat, lng, text, description)
        {
        }
    }
}
