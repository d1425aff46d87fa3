using System;
using System.Threading.Tasks;

/// <summary>
/// Owns a TaskRunner and runs Execute on it: Attempt starts the work, Stop cancels it.
/// </summary>
internal abstract class TaskOwner
{
    private readonly TaskRunner runner = new TaskRunner();

    internal TaskRunner Runner => runner;

    internal TaskStatus Status => runner.Status;

    internal abstract bool IsReady { get; }

    protected abstract void Execute();

    internal abstract bool Attempt();

    protected bool TryStart(TaskCreationOptions options)
    {
        return runner.StartTask(Execute, options);
    }

    internal bool Stop()
    {
        return runner.StopTask();
    }
}

/// <summary>
/// Watches the network availability and raises StateChanged when it changes.
/// </summary>
internal class WorkerTask : TaskOwner
{
    internal event EventHandler StateChanged;

    internal override bool IsReady => Status == TaskStatus.Running;

    internal override bool Attempt()
    {
        return TryStart(TaskCreationOptions.LongRunning);
    }

    protected override void Execute()
    {
        bool available = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        while (!Runner.CancellationSource.IsCancellationRequested)
        {
            System.Threading.Thread.Sleep(1000);
            bool now = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            if (now == available)
                continue;
            available = now;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
