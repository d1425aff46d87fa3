using System.Collections.Concurrent;
using System.Threading.Tasks;

/// <summary>
/// A message handed to a MessageQueueBase.
/// </summary>
internal abstract class MessageBase
{
    internal string MessageId { get; set; }

    internal string MessageSource { get; set; }

    internal string MessageTarget { get; set; }
}

internal class RequestMessage : MessageBase
{
    internal string RequestBody { get; set; }
}

internal class ResponseMessage : MessageBase
{
    internal string ResponseBody { get; set; }
}

/// <summary>
/// Queues messages and hands them one by one to HandleMessage on the owned task.
/// </summary>
internal abstract class MessageQueueBase : TaskOwner
{
    private readonly ConcurrentQueue<MessageBase> queue = new ConcurrentQueue<MessageBase>();

    /// <summary>Service paths of the registration web service (relative to its base address).</summary>
    protected const string POINTPERSON_WS = "pointperson";
    protected const string POINTINFO_WS = "pointinfo";

    internal override bool IsReady => Status == TaskStatus.Running;

    protected internal abstract void HandleMessage(MessageBase message);

    internal void Enqueue(MessageBase message)
    {
        queue.Enqueue(message);
    }

    internal override bool Attempt()
    {
        return TryStart(TaskCreationOptions.LongRunning);
    }

    protected override void Execute()
    {
        while (!Runner.CancellationSource.IsCancellationRequested)
        {
            if (queue.TryDequeue(out MessageBase message))
                HandleMessage(message);
            else
                System.Threading.Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Reads the answer of the registration service: the name of a LabelKind; anything else is a failure.
    /// </summary>
    protected static LabelKind ParseStatusCode(string response)
    {
        LabelKind kind;
        if (response != null && System.Enum.TryParse(response.Trim(), out kind) && System.Enum.IsDefined(typeof(LabelKind), kind) && kind != LabelKind.Pending)
            return kind;
        return LabelKind.ConnectionFailed;
    }
}

/// <summary>
/// Names of the form fields and the method of the registration web service.
/// </summary>
internal static class WS
{
    internal const string POST = "POST";
    internal const string PARAM_SECURE_ID = "secure_id";
    internal const string PARAM_FROM_GEO = "from_geo";
    internal const string PARAM_TO_GEO = "to_geo";
    internal const string PARAM_FROM_DATE = "from_date";
}
