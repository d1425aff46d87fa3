internal class DefaultRecord : SerializableRecord
{
    internal DefaultRecord() : base(EntryKind.oPlain) // Constructor.
    {
        // No code here!
    }
}
