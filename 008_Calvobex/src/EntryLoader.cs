/*
 * Decides a cache status for a labeled item. Fetch decodes the item's label into a key and picks
 * one of three GetStatus overloads from the key's kind. Each overload then compares the key's
 * fields and dates against the item's owning entry. Every failed precondition, unknown kind or
 * thrown exception yields the status the table holds at index 0, which serves as the default
 * throughout.
 */
using System;

internal class EntryLoader : PlainResolver
{
    private readonly ResponseDecoder factory;

    internal EntryLoader()
    {
        factory = new ResponseDecoder();
    }

    /// <summary>
    /// For value records the item must be visible, and the key's Region and Zone must equal the
    /// entry's Level and Version; otherwise the default is kept.
    /// </summary>
    private static CacheStatus GetStatus(ValueRecord key, bool visible, CacheEntry entry)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);

        if (key == null || !visible || entry == null || !entry.IsValid())
        {
            return status;
        }

        try
        {
            if (key.Region == entry.Level && key.Zone == entry.Version)
            {
                TimeSpan expirationSpan = key.Expires - DateTime.UtcNow;
                // The cast truncates toward zero, so 2.9 days left counts as 2 and half a day past
                // expiry counts as 0.
                int timeRemainingInDays = (int)expirationSpan.TotalDays;

                if (timeRemainingInDays > ResourceTable.GetInt(0))
                {
                    if (timeRemainingInDays <= ResourceTable.GetInt(16))
                    {
                        // Only inside the upper day bound are both Tag and Locale checked against
                        // the machine's MAC address; a longer remaining span keeps the default.
                        string macAddress = HardwareInfo.GetMacAddress();
                        if (key.Tag == macAddress)
                        {
                            if (key.Locale == macAddress)
                            {
                                status = (CacheStatus)(byte)ResourceTable.GetInt(17);
                            }
                        }
                    }
                }
                else
                {
                    status = (CacheStatus)(byte)ResourceTable.GetInt(15);
                }
            }
        }
        catch
        {
            status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        }

        return status;
    }

    private static CacheStatus GetStatus(PageKey key, bool visible, CacheEntry entry)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);

        if (key == null || entry == null || !entry.IsValid())
        {
            return status;
        }

        try
        {
            // The key must be older than the configured hour threshold and share the entry's
            // Level. The day gap between its Expires and the entry's Expiry then picks one of two
            // statuses.
            TimeSpan expirationSpan = DateTime.UtcNow - key.Created;

            if (expirationSpan.TotalHours > ResourceTable.GetDouble(1) && key.Region == entry.Level)
            {
                expirationSpan = key.Expires - entry.Expiry;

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

    private static CacheStatus GetStatus(DefaultRecord record, bool visible, CacheEntry entry)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);

        if (record == null || entry == null || !entry.IsValid())
        {
            return status;
        }

        try
        {
            TimeSpan expirationSpan = DateTime.UtcNow - record.Created;

            if (expirationSpan.TotalHours > ResourceTable.GetDouble(1))
            {
                // This gap is computed before the match test but only used once Region and Zone
                // both match the entry.
                expirationSpan = record.Created - entry.Expiry;

                if (record.Region != entry.Level || record.Zone != entry.Version)
                {
                    status = (CacheStatus)(byte)ResourceTable.GetInt(20);
                }
                else if (expirationSpan.TotalDays > ResourceTable.GetDouble(1))
                {
                    status = (CacheStatus)(byte)ResourceTable.GetInt(19);
                }
            }
        }
        catch
        {
            status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        }

        return status;
    }

    internal override CacheStatus Fetch(LabeledItem item)
    {
        CacheStatus status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        DescribedItem describedItem = item as DescribedItem;

        if (describedItem == null || !describedItem.CanUse())
        {
            return status;
        }

        try
        {
            LabeledItem labeledItem = describedItem;
            CacheKey key = factory.__n37f22517fa4f9c7ac2beeddf(labeledItem.Label);
            EntryKind kind = key.Kind;

            // Kinds are offset by the table value at index 1, so a kind equal to that value, the
            // one PageKey passes to its base constructor, lands in case 0; kinds outside the three
            // cases keep the default.
            switch ((byte)kind - ResourceTable.GetInt(1))
            {
                case 0:
                    // An as-cast that fails passes null, which the overload turns into the default
                    // status.
                    status = GetStatus(key as PageKey, labeledItem.IsVisible, labeledItem.Owner);
                    break;
                case 1:
                    status = GetStatus(key as DefaultRecord, labeledItem.IsVisible, labeledItem.Owner);
                    break;
                case 2:
                    status = GetStatus(key as ValueRecord, labeledItem.IsVisible, labeledItem.Owner);
                    break;
            }
        }
        catch
        {
            status = (CacheStatus)(byte)ResourceTable.GetInt(0);
        }

        return status;
    }
}
