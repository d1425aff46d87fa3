/*
 * Holds four integer settings together as a mutable value type for shapefile indexing.
 */
namespace iSiMAN5.App.Controls.Map.Providers.Shapefile.Indexing
{
    public struct Heuristic
    {
        public int Maxdepth;
        public int Minerror;
        public int Mintricnt;
        public int Tartricnt;
    }
}
