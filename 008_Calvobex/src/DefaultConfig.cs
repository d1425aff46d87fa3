using System;

internal static class DefaultConfig
{
    internal static readonly CacheEntry DefaultOptions;
    internal static readonly Guid DefaultProviderId;

    static DefaultConfig()
    {
        var options = new CacheEntry();
        options.Level = 0;
        options.Version = (short)ResourceTable.GetInt(31);
        options.Prefix = StringDecryptor.DecryptString("", 57936);
        options.Suffix = StringDecryptor.DecryptString("", 59474);
        options.Expiry = new DateTime(
            ResourceTable.GetInt(276),
            ResourceTable.GetInt(18),
            ResourceTable.GetInt(34),
            ResourceTable.GetInt(40),
            ResourceTable.GetInt(57),
            ResourceTable.GetInt(31),
            0,
            DateTimeKind.Utc);
        DefaultOptions = options;

        DefaultProviderId = new Guid(StringDecryptor.DecryptString("", 62860));
    }
}
