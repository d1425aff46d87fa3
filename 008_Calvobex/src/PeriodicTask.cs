/// <summary>
/// Runs a callback repeatedly on a background task until the runner's cancellation is requested,
/// waiting at least IntervalSeconds between calls.
/// </summary>
internal class PeriodicTask : TaskOwner {
private const int IntervalLimit = 20;

private SignalHandler callback;

private int intervalSeconds;

internal SignalHandler Callback {
get {
return callback;
}
set {
callback = value;
}
}

internal PeriodicTask() {
intervalSeconds = 1;
}

internal override bool IsReady {
get {
return (int)Status == ResourceTable.GetInt(2);
}
}

internal int IntervalSeconds {
get {
return intervalSeconds;
}
set {
// Clamped to at least one second, so 0 or -5 become 1.
intervalSeconds = value < 1 ? 1 : value;
}
}

/// <summary>
/// 작업코드
/// </summary>
protected override void Execute() {
System.DateTime lastRun = System.DateTime.Now;
while(!Runner.CancellationSource.IsCancellationRequested) {
// Any exception, including one thrown by the callback, is swallowed and the loop continues.
try {
System.TimeSpan elapsed = System.DateTime.Now - lastRun;
if (elapsed.TotalSeconds >= (double)IntervalSeconds) {
SignalHandler handler = Callback;
if (handler != null) {
handler.Invoke();
}
// The interval is timed from the end of the callback: with a 1 s interval, a callback that takes 2
// s starts about every 3 s.
lastRun = System.DateTime.Now;
}
else {
System.Threading.Thread.Sleep(ResourceTable.GetInt(10));
}
}
catch {
lastRun = System.DateTime.Now;
}
}
}

/// <summary>
/// 작업시작
/// </summary>
/// <returns>
/// 작업의 정상적 시작 여부
/// </returns>
internal override bool Attempt() {
return TryStart((System.Threading.Tasks.TaskCreationOptions)ResourceTable.GetInt(3));
}
}
