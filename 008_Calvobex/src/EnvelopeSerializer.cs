/// <summary>
/// Builds the registration codes the registration dialogs show and send. The code format belongs to
/// the hidden licence data of the library: this build makes no code (null), so registration stops there.
/// </summary>
internal abstract class EnvelopeSerializerBase
{
    internal static CacheEntry2 CreateEnvelope()
    {
        return new CacheEntry2 { Timestamp = System.DateTime.UtcNow };
    }
}

internal class EnvelopeSerializer : EnvelopeSerializerBase
{
    internal string SerializeRequest(CacheEntry entry)
    {
        return null;
    }

    internal string SerializeEnvelope(CacheEntry2 entry)
    {
        return null;
    }
}

/// <summary>
/// Resolves the licence status of a labelled item (EntryLoader).
/// </summary>
internal abstract class PlainResolver
{
    internal abstract CacheStatus Fetch(LabeledItem item);
}

/// <summary>
/// Decodes a licence key text into its record. The key format is hidden: nothing is decoded, every key is refused.
/// </summary>
internal class ResponseDecoder
{
    internal CacheKey __n37f22517fa4f9c7ac2beeddf(string label)
    {
        throw new System.NotSupportedException("Licence keys are not decoded in this build.");
    }
}
