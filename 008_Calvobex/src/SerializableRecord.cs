/*
 * Adds two integers, priority and weight, to a cache key and carries them through binary
 * serialization, equality and hashing. Each override runs the base part first, so the stream holds
 * the base fields followed by priority and then weight.
 */
using System.IO;
using System;

internal abstract class SerializableRecord : CacheKey
{
    private Int32 priority;
    private Int32 weight;

    internal int Priority
    {
        get {
            return priority;
        }
        set {
            priority = value;
        }
    }

    internal int Weight
    {
        get {
            return weight;
        }
        set {
            weight = value;
        }
    }

    internal SerializableRecord(EntryKind kind) : base(kind) // Constructor.
    {
        // No code here!
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        base.WriteTo(writer);
        writer.Write(priority);
        writer.Write(weight);
    }

    /// <summary>
    /// This must read in the same order WriteTo wrote: base fields, then priority, then weight.
    /// </summary>
    internal override void ReadFrom(BinaryReader reader)
    {
        base.ReadFrom(reader);
        priority = reader.ReadInt32();
        weight = reader.ReadInt32();
    }

    public override bool Equals(object obj)
    {
        SerializableRecord record = obj as SerializableRecord;

        if (record == null)
            return false;

        // The base comparison receives the original object, so differences at the base level
        // decide first.
        if (!base.Equals(obj))
            return false;

        if (priority != record.priority)
            return false;

        return (weight == record.weight);
    }

    public override int GetHashCode()
    {
        // XOR combines the parts, so priority 3 and weight 3 cancel to 0 and hash the same as
        // priority 0 and weight 0 over the same base.
        return (base.GetHashCode() ^ priority.GetHashCode() ^ weight.GetHashCode());
    }
}
