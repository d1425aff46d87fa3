/*
 * Three ways to supply default data: Default, Custom or Empty.
 */
namespace iSiMAN5.App.Enums
{
    public enum DefaultDataFetchMode
    {
        Default,
        Custom,
        Empty
    }
}
