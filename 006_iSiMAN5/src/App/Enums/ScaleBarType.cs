/*
 * Scale bar style: numeric or graphic.
 */
namespace iSiMAN5.App.Enums
{
    public enum ScaleBarType
    {
        Numeric,
        Graphic
    }
}
