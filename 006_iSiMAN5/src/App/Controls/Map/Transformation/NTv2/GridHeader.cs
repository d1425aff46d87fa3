/*
 * Holds the header of one subgrid in a coordinate-shift grid file: name, parent, created and
 * updated text, latitude and longitude bounds, increments, and GS_COUNT.
 */
namespace iSiMAN5.App.Controls.Map.Transformation.NTv2 {
    public class GridHeader {
        public string SUB_NAME { get; set; }
        public string PARENT { get; set; }
        public string CREATED { get; set; }
        public string UPDATED { get; set; }
        public double S_LAT { get; set; }
        public double N_LAT { get; set; }
        public double E_LONG { get; set; }
        public double W_LONG { get; set; }
        public double LAT_INC { get; set; }
        public double LONG_INC { get; set; }
        public int GS_COUNT { get; set; }
    }
}
