/*
 * ISO paper sizes from A5 up to A0, plus a Custom size.
 */
namespace iSiMAN5.App.Enums
{
    public enum PaperSize
    {
        A5,
        A4,
        A3,
        A2,
        A1,
        A0,
        Custom
    }
}
