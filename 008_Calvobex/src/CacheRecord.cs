/*
 * Pairs a status byte with a UTC timestamp, serializes both in that order, copies them from
 * another record, and treats two records as equal when both fields match.
 */
using System;
using System.IO;

internal class CacheRecord : SerializableMessage
{
    internal CacheStatus Status { get; set; }

    internal DateTime Stamp { get; set; }

    internal CacheRecord()
    {
        // A new record starts with the table's default status and the current UTC time.
        Status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        Stamp = DateTime.UtcNow;
    }

    internal void CopyFrom(CacheRecord record)
    {
        if (record == null)
        {
            return;
        }

        Status = record.Status;
        Stamp = record.Stamp;
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        writer.Write((byte)Status);
        writer.Write(Stamp.Ticks);
    }

    internal override void ReadFrom(BinaryReader reader)
    {
        Status = (CacheStatus)reader.ReadByte();
        Stamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
    }

    public override bool Equals(object obj)
    {
        CacheRecord record = obj as CacheRecord;

        // The body always exits on its first pass, so null, another type or a different Status all
        // end in false.
        while (record != null)
        {
            if (Status != record.Status)
            {
                break;
            }

            return Stamp == record.Stamp;
        }
        return false;
    }

    public override int GetHashCode()
    {
        return Status.GetHashCode() ^ Stamp.GetHashCode();
    }
}
