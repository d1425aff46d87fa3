/// <summary>
/// Command identifiers for ExecWB and QueryCommandStatus, given as fixed numeric values.
/// </summary>
internal enum CommandIdOption
{
    ShowHelpId = 0x3f,
    ShowMessageId = 0x40
}
