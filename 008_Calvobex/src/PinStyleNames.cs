/*
 * Maps each pin style to a display name through a table filled once in the static constructor,
 * using the same four row keys as the pin-style code table.
 */
using Calvobex.GoogleMap.Features.Markers.Legacy;

/// <summary>
/// Provides the names of pin styles.
/// </summary>
internal class PinStyleNames
{
    private static readonly object[,] _names;

    static PinStyleNames()
    {
        var names = new object[ResourceTable.GetInt(6), ResourceTable.GetInt(1)];
        names[ResourceTable.GetInt(0), ResourceTable.GetInt(0)] = StringDecryptor.DecryptString("", 58030);
        names[ResourceTable.GetInt(1), ResourceTable.GetInt(0)] = StringDecryptor.DecryptString("", 62652);
        names[ResourceTable.GetInt(3), ResourceTable.GetInt(0)] = StringDecryptor.DecryptString("", 59075);
        names[ResourceTable.GetInt(2), ResourceTable.GetInt(0)] = StringDecryptor.DecryptString("", 60057);
        _names = names;
    }

    internal static string PinStyleName(EPinStyle style)
    {
        // Indexed by the raw enum value; a row that the constructor did not fill returns null.
        return (string)_names[(int)style, ResourceTable.GetInt(0)];
    }
}
