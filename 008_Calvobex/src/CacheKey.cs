/*
 * Holds the fields that identify a cached entry, writes them to and reads them from a binary
 * stream in one fixed order, and compares them for equality. Kind is set only by a subclass
 * constructor and is never serialized, so a reader has to build the matching subclass before
 * calling ReadFrom.
 */
using System;

internal abstract class CacheKey : SerializableMessage
{
    internal EntryKind Kind { get; private set; }

    internal byte Region { get; set; }

    internal short Zone { get; set; }

    internal string Locale { get; set; }

    internal string Tag { get; set; }

    internal DateTime Created { get; set; }

    internal DateTime Expires { get; set; }

    internal int Version { get; set; }

    protected CacheKey(EntryKind kind)
    {
        this.Kind = kind;

        // Version starts at -1 until a caller sets it or ReadFrom overwrites it.
        Version = -1;
    }

    internal override void WriteTo(System.IO.BinaryWriter writer)
    {
        writer.Write(Region);
        writer.Write(Zone);
        // Null strings are written as empty, so a null Locale or Tag reads back as an empty
        // string.
        writer.Write(Locale ?? string.Empty);
        writer.Write(Tag ?? string.Empty);
        writer.Write(Created.Ticks);
        writer.Write(Expires.Ticks);
        writer.Write(Version);
    }

    internal override void ReadFrom(System.IO.BinaryReader reader)
    {
        Region = reader.ReadByte();
        Zone = reader.ReadInt16();
        Locale = reader.ReadString();
        Tag = reader.ReadString();
        // Only ticks are stored, so read-back dates are marked UTC whatever kind they had when
        // written.
        Created = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        Expires = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        Version = reader.ReadInt32();
    }

    public override bool Equals(object obj)
    {
        if (obj is CacheKey key)
        {
            if (Kind != key.Kind ||
                Region != key.Region ||
                Zone != key.Zone ||
                Locale != key.Locale ||
                Tag != key.Tag ||
                Created != key.Created ||
                Expires != key.Expires ||
                Version != key.Version)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return
            Kind.GetHashCode() ^
            Region.GetHashCode() ^
            Zone.GetHashCode() ^
            Locale.GetHashCode() ^
            Tag.GetHashCode() ^
            Created.GetHashCode() ^
            Expires.GetHashCode() ^
            Version.GetHashCode();
    }
}
