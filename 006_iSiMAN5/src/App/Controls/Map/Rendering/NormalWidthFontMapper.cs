/*
 * Resolves a SkiaSharp typeface for a RichTextKit text style, always requesting normal glyph
 * width. A fallback chain means a typeface is always returned. Text layout can use the shared
 * Default instance in place of the library's own mapper.
 */
using SkiaSharp;
using Topten.RichTextKit;
using IStyle = Topten.RichTextKit.IStyle;
using Typeface = SkiaSharp.SKTypeface;

namespace iSiMAN5.App.Controls.Map.Rendering {
    /// Corrects issue from here: https://github.com/toptensoftware/RichTextKit/issues/145.
    public class NormalWidthFontMapper : FontMapper {
        private const string DEFAULT_FONT = "Arial";
        public static NormalWidthFontMapper Default = new();

        public override Typeface TypefaceFromStyle(IStyle style, bool ignoreFontVariants) {
            // Superscript and subscript runs get 100 added to the requested weight unless variants
            // are ignored; for example, 400 becomes 500.
            int weightCompensation = 0;
            if (!ignoreFontVariants) {
                switch (style.FontVariant) {
                    case FontVariant.SuperScript:
                    case FontVariant.SubScript:
                        weightCompensation += 100;
                        break;
                    default:
                        break;
                }
            }

            Typeface typeface = Typeface.FromFamilyName(style.FontFamily,
                (SKFontStyleWeight)(style.FontWeight + weightCompensation),
                SKFontStyleWidth.Normal,
                style.FontItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

            // If the requested family yields null, Arial with the same weight, width and slant is
            // tried, and then the platform default.
            typeface ??= Typeface.FromFamilyName(DEFAULT_FONT,
                (SKFontStyleWeight)(style.FontWeight + weightCompensation),
                SKFontStyleWidth.Normal,
                style.FontItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

            typeface ??= Typeface.CreateDefault();

            return typeface;
        }

    }
}
