/// <summary>
/// Toolbar states numbered from one, so a default zero value matches neither member.
/// </summary>
internal enum ToolbarStateOption
{
    Hidden = 1,
    Shown = 2
}
