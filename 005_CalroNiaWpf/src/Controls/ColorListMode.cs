/*
 * Selects which set of colours a colour list offers, if any.
 */
namespace CalroNia.Wpf.Controls
{
    public enum ColorListMode
    {
        None,
        Standard,
        StandardWithTransparent,
        Custom
    }
}
