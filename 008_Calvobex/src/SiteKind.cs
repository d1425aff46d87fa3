/// <summary>
/// Row of StringTable (SharedHelpers.cs): the order of its rows.
/// </summary>
internal enum SiteKind
{
    Pinnacle,
    Isn88,
    Bet188
}
