/*
 * Forwards flag and count reads and writes, a reset and a directions request to a BridgeBase. Each
 * call resolves the member name through StringDecryptor.DecryptString at call time.
 */
using Calvobex.GoogleMap.Directions.Request;

/// <summary>
/// ブリッジへの呼び出しを中継します.
/// </summary>
internal class DispatchWrapper
{
    private BridgeBase dispatch;

    /// <summary>
    /// 呼び出し先のブリッジ.
    /// </summary>
    internal BridgeBase Dispatch
    {
        get { return dispatch; }
        private set { dispatch = value; }
    }

    internal DispatchWrapper(BridgeBase bridge)
    {
        // No null check is made, so a null bridge fails only at the first member call.
        Dispatch = bridge;
    }

    internal bool ReadFlag()
    {
        // The unboxing cast throws if the bridge returns null or anything other than a boxed bool;
        // ReadCount behaves the same way for int.
        return (bool)Dispatch.InvokeMember(StringDecryptor.DecryptString("", 62986));
    }

    internal void WriteFlag(bool value)
    {
        Dispatch.InvokeMember(StringDecryptor.DecryptString("", 57346), new object[] { value });
    }

    internal int ReadCount()
    {
        return (int)Dispatch.InvokeMember(StringDecryptor.DecryptString("", 60235));
    }

    internal void Reset()
    {
        Dispatch.InvokeMember(StringDecryptor.DecryptString("", 58529));
    }

    internal void WriteCount(int value)
    {
        Dispatch.InvokeMember(StringDecryptor.DecryptString("", 60692), new object[] { value });
    }

    /// <summary>
    /// 経路検索要求を検証してブリッジへ送ります.
    /// </summary>
    /// <param name="request">経路検索要求</param>
    internal void SendDirectionsRequest(DirectionsRequest request)
    {
        // Validation runs before formatting, so its effects on a bad request happen before
        // anything reaches the bridge; the formatted request is then sent as the only argument, at
        // level 0.
        request.Validate();
        Dispatch.InvokeMember(
            StringDecryptor.DecryptString("", 59507),
            new object[] { DirectionsRequestFormatter.FormatDirectionsRequest(0, request) });
    }
}
