/*
 * Gives a status for a record against an entry without the age or visibility checks EntryLoader
 * applies. The public Evaluate tries PageKey first, then DefaultRecord, and any other or null
 * record gets the default. A null entry throws inside the private overloads and is caught, so it
 * also yields the default.
 */
using System;

internal static class ExpiryChecker
{
    private static CacheStatus Evaluate(PageKey key, CacheEntry entry)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);

        try
        {
            if (key.Region == entry.Level)
            {
                // A gap larger than the configured day count gives one status; anything up to it,
                // including negative gaps, gives the other.
                TimeSpan expirationSpan = key.Expires - entry.Expiry;

                if (expirationSpan.TotalDays > ResourceTable.GetDouble(1))
                {
                    status = (CacheStatus)(byte)ResourceTable.GetInt(6);
                }
                else
                {
                    status = (CacheStatus)(byte)ResourceTable.GetInt(18);
                }
            }
        }
        catch
        {
            status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        }

        return status;
    }

    private static CacheStatus Evaluate(DefaultRecord record, CacheEntry entry)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);

        try
        {
            // No dates are checked here: matching Region and Zone give one status, and any
            // mismatch gives the other.
            if (record.Region == entry.Level && record.Zone == entry.Version)
            {
                status = (CacheStatus)(byte)ResourceTable.GetInt(19);
            }
            else
            {
                status = (CacheStatus)(byte)ResourceTable.GetInt(20);
            }
        }
        catch
        {
            status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        }

        return status;
    }

    internal static CacheStatus Evaluate(SerializableRecord record, CacheEntry entry)
    {
        PageKey pageKey = record as PageKey;
        DefaultRecord defaultRecord = record as DefaultRecord;

        if (pageKey != null)
        {
            return Evaluate(pageKey, entry);
        }

        if (defaultRecord != null)
        {
            return Evaluate(defaultRecord, entry);
        }

        return (CacheStatus)(byte)ResourceTable.GetInt(0);
    }
}
