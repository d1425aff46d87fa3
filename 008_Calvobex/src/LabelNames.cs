/// <summary>
/// Maps each LabelKind to the string stored in the first column of a table, using the kind's byte
/// value as the row index. The static constructor fills the table once, and its dimensions come
/// from ResourceTable. Rows left unassigned return null, and a value past the last row throws
/// IndexOutOfRangeException.
/// </summary>
internal static class LabelNames
{
    private const int C_SELECTED_INDEX = 0;

    private static readonly object[,] LicenceOrigins;

    private static int ScalarType(LabelKind kind)
    {
        return (byte)kind;
    }

    internal static string GetLabel(LabelKind kind)
    {
        return (string)LicenceOrigins[ScalarType(kind), C_SELECTED_INDEX];
    }

    static LabelNames()
    {
        object[,] licenceOrigins = new object[ResourceTable.GetInt(18), ResourceTable.GetInt(1)];
        licenceOrigins[ResourceTable.GetInt(0), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_UNKNOWN";
        licenceOrigins[ResourceTable.GetInt(1), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_WIFI";
        licenceOrigins[ResourceTable.GetInt(3), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_ETHERNET";
        licenceOrigins[ResourceTable.GetInt(2), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_MOBILE_BROAD";
        licenceOrigins[ResourceTable.GetInt(6), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_LOOPBACK";
        licenceOrigins[ResourceTable.GetInt(12), ResourceTable.GetInt(0)] = "NL_INTERFACE_MEDIA_TYPE_MAX";

        LicenceOrigins = licenceOrigins;
    }
}
