/// <summary>
/// Byte-sized palette index from Color0 to Color16, each member valued as its number; Color16 is
/// the only one needing a fifth bit.
/// </summary>
internal enum PaletteOption : byte
{
    Color0 = 0b0,
    Color1 = 0b1,
    Color2 = 0b10,
    Color3 = 0b11,
    Color4 = 0b100,
    Color5 = 0b101,
    Color6 = 0b110,
    Color7 = 0b111,
    Color8 = 0b1000,
    Color9 = 0b1001,
    Color10 = 0b1010,
    Color11 = 0b1011,
    Color12 = 0b1100,
    Color13 = 0b1101,
    Color14 = 0b1110,
    Color15 = 0b1111,
    Color16 = 0b10000
}
