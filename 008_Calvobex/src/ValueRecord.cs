/*
 * A cache key of kind oHyperlynx that adds one integer value. The value is written and read after
 * the base fields and takes part in equality and hashing.
 */
using System;
using System.IO;

internal class ValueRecord : CacheKey
{
    private Int32 value;

    internal int Value
    {
        get {
            return this.value;
        }
        set {
            this.value = value;
        }
    }

    internal ValueRecord() : base(EntryKind.oHyperlynx) // Constructor.
    {
        // No code here!
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        base.WriteTo(writer);
        writer.Write(value);
    }

    /// <summary>
    /// Reads the value after the base fields, mirroring the order WriteTo uses.
    /// </summary>
    internal override void ReadFrom(BinaryReader reader)
    {
        base.ReadFrom(reader);
        value = reader.ReadInt32();
    }

    public override bool Equals(object obj)
    {
        ValueRecord record = obj as ValueRecord;

        if (record == null)
            return false;

        // A matching base is required before the values are compared.
        if (!base.Equals(obj))
            return false;

        return (value == record.value);
    }

    public override int GetHashCode()
    {
        // Equal records produce equal hashes because both of their parts are equal.
        return (base.GetHashCode() ^ value.GetHashCode());
    }
}
