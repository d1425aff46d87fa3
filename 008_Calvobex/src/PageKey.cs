/// <summary>
/// A serializable record whose kind is fixed by its constructor from ResourceTable.
/// </summary>
internal class PageKey : SerializableRecord
{
    internal PageKey() : base((EntryKind)(byte)ResourceTable.GetInt(1))
    {
    }
}
