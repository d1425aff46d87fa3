/// <summary>
/// Execution option for ExecWB; Default is its only member and is zero.
/// </summary>
internal enum CommandExecOption
{
    Default
}
