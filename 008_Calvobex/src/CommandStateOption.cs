/// <summary>
/// Status returned by QueryCommandStatus; only Supported, value 1, is named.
/// </summary>
internal enum CommandStateOption
{
    Supported = 1
}
