/*
 * Holds a place's plus code in two string forms, compound and global, each settable on its own.
 */
namespace Calvobex.GoogleMap.Places
{
    public class PlacePlusCode
    {
        private string compoundCode;
        private string globalCode;

        public string CompoundCode { get { return compoundCode; } set { compoundCode = value; } }
        public string GlobalCode { get { return globalCode; } set { globalCode = value; } }
    }
}
