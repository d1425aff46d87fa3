/// <summary>
/// Integer X and Y pair, both zero in a default instance.
/// </summary>
internal struct ScreenPoint
{
    public int X;
    public int Y;
}
