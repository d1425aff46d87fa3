/*
 * How an image is scaled: fit, fill, or kept at its original size.
 */
namespace iSiMAN5.App.Enums
{
    public enum ImageScalingMode
    {
        Fit,
        Fill,
        Original
    }
}
