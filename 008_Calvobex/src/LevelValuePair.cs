/// <summary>
/// Pairs a LogLevelOption with any object; a default instance holds Trace and null.
/// </summary>
internal struct LevelValuePair
{
    public LogLevelOption Level;
    public object Value;
}
