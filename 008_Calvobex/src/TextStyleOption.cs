/// <summary>
/// Distinct single-bit values; Bold | Underline gives 0x11, and None is zero.
/// </summary>
internal enum TextStyleOption
{
    None = 0,
    Bold = 1,
    Italic = 2,
    Underline = 0x10,
    Strike = 0x20,
    Highlight = 0x40,
    Blink = 0x100,
    Sticky = 0x200,
    Hidden = 0x400
}
