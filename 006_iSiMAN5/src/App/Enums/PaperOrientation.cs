/*
 * Page orientation: portrait or landscape.
 */
namespace iSiMAN5.App.Enums
{
    public enum PaperOrientation
    {
        Portrait,
        Landscape
    }
}
