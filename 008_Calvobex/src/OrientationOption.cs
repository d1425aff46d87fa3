/// <summary>
/// Orientation choices numbered 0 to 4, with Default as the zero value.
/// </summary>
internal enum OrientationOption
{
    Default = 0,
    Horizontal = 1,
    Vertical = 2,
    Diagonal = 3,
    Custom = 4
}
