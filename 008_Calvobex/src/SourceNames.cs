/// <summary>
/// Looks up a name for an EntryKind by using its byte value as the row of a table built once in the
/// static constructor; unassigned rows return null and out-of-range values throw.
/// </summary>
internal static class SourceNames
{
    private const int C_SELECTED_INDEX = 0;

    private static readonly object[,] UserOperatingSystems;

    private static int ScalarType(EntryKind kind)
    {
        return (byte)kind;
    }

    internal static string GetName(EntryKind kind)
    {
        return (string)UserOperatingSystems[ScalarType(kind), C_SELECTED_INDEX];
    }

    static SourceNames()
    {
        object[,] names = new object[ResourceTable.GetInt(6), ResourceTable.GetInt(1)];
        names[ResourceTable.GetInt(0), ResourceTable.GetInt(0)] = "LICENCE_UNKNOWN";
        names[ResourceTable.GetInt(1), ResourceTable.GetInt(0)] = "LTT_UNKNOWN";
        names[ResourceTable.GetInt(3), ResourceTable.GetInt(0)] = "LTT_NOT_TRANSFERRED";
        names[ResourceTable.GetInt(2), ResourceTable.GetInt(0)] = "LTT_TRANSFERRED";

        UserOperatingSystems = names;
    }
}
