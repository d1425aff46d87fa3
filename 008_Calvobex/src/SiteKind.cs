/// <summary>
/// Row of StringTable (o.cs): the order of its rows.
/// </summary>
internal enum SiteKind
{
    Pinnacle,
    Isn88,
    Bet188
}
