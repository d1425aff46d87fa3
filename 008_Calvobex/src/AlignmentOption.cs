/// <summary>
/// Alignment values on separate bits: None 0, Top 1, Bottom 2, Middle 4.
/// </summary>
internal enum AlignmentOption
{
    None = 0b0000,
    Top = 0b0001,
    Bottom = 0b0010,
    Middle = 0b0100
}
