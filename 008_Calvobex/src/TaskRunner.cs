/// <summary>
/// Owns one background Task and its CancellationTokenSource at a time. A start method replaces both
/// with fresh instances unless the current task's status matches the blocking value from
/// ResourceTable. StopTask requests cancellation and polls until that status changes or TimeoutMs
/// passes, and ReleaseResources disposes both. The started action must watch the token itself,
/// since cancelling does not halt code that is already running.
/// </summary>
internal class TaskRunner {
internal const int DefaultTimeoutMs = 3000;

private int timeoutMs;

private System.Threading.Tasks.Task currentTask;

private System.Threading.CancellationTokenSource cancellationSource;

/// <summary>
/// 타임-아웃 시간
/// </summary>
internal int TimeoutMs {
get {
return timeoutMs;
}
set {
timeoutMs = value;
}
}

/// <summary>
/// 작업의 실행 태스크
/// </summary>
internal System.Threading.Tasks.Task CurrentTask {
get {
return currentTask;
}
private set {
currentTask = value;
}
}

/// <summary>
/// 작업의 종료 토큰
/// </summary>
internal System.Threading.CancellationTokenSource CancellationSource {
get {
return cancellationSource;
}
private set {
cancellationSource = value;
}
}

/// <summary>
/// 작업의 실행 상태
/// </summary>
internal System.Threading.Tasks.TaskStatus Status {
get {
if (CurrentTask != null) {
return CurrentTask.Status;
}
// With no task yet, a status taken from ResourceTable is reported instead.
return (System.Threading.Tasks.TaskStatus)ResourceTable.GetInt(3);
}
}

internal TaskRunner() {
TimeoutMs = ResourceTable.GetInt(11);
CurrentTask = null;
CancellationSource = null;
}

/// <param name="action">비동기 작업</param>
/// <param name="options">비동기 옵션</param>
/// <returns>작업의 시작 여부</returns>
internal bool StartTask(System.Action action, System.Threading.Tasks.TaskCreationOptions options) {
if (action == null) {
return false;
}
// A task whose status equals the table value at index 2 blocks a new start, and the method returns
// false without touching that task.
if (CurrentTask != null && (int)CurrentTask.Status == ResourceTable.GetInt(2))
return false;
try {
// The old source is disposed and replaced first, so the new task always gets an uncancelled token.
if (CancellationSource != null) {
CancellationSource.Dispose();
CancellationSource = null;
}
CancellationSource = new System.Threading.CancellationTokenSource();
if (CurrentTask != null) {
CurrentTask.Dispose();
CurrentTask = null;
}
// The token only keeps the task from starting if it is cancelled before the task is scheduled.
CurrentTask = System.Threading.Tasks.Task.Factory.StartNew(action, CancellationSource.Token, options, System.Threading.Tasks.TaskScheduler.Default);
return true;
}
catch {
return false;
}
}

/// <param name="action">비동기 작업</param>
/// <param name="state">매개변수</param>
/// <param name="options">비동기 옵션</param>
/// <returns>작업의 시작 여부</returns>
internal bool StartTaskWithState(System.Action<object> action, object state, System.Threading.Tasks.TaskCreationOptions options) {
if (action == null) {
return false;
}
if (CurrentTask != null && (int)CurrentTask.Status == ResourceTable.GetInt(2))
return false;
try {
if (CancellationSource != null) {
CancellationSource.Dispose();
CancellationSource = null;
}
CancellationSource = new System.Threading.CancellationTokenSource();
if (CurrentTask != null) {
CurrentTask.Dispose();
CurrentTask = null;
}
CurrentTask = System.Threading.Tasks.Task.Factory.StartNew(action, state, CancellationSource.Token, options, System.Threading.Tasks.TaskScheduler.Default);
return true;
}
catch {
return false;
}
}

/// <summary>
/// 작업의 안전한 종료
/// </summary>
/// <returns>작업의 종료 여부</returns>
internal bool StopTask() {
bool stopped = false;
System.DateTime started = default(System.DateTime);
System.TimeSpan elapsed = default(System.TimeSpan);
if (CurrentTask == null || (int)CurrentTask.Status != ResourceTable.GetInt(2))
return false;
if (CancellationSource == null)
return false;
try {
CancellationSource.Cancel();
stopped = true;
started = System.DateTime.Now;
// Status is polled every ResourceTable.GetInt(12) ms. With TimeoutMs at 3000, a status that still
// matches after just over 3000 ms gives false, even though Cancel was requested.
while ((int)Status == ResourceTable.GetInt(2)) {
System.Threading.Thread.Sleep(ResourceTable.GetInt(12));
elapsed = System.DateTime.Now - started;
if (elapsed.TotalMilliseconds > (double)TimeoutMs) {
stopped = false;
break;
}
}
}
catch {
stopped = false;
}
return stopped;
}

/// <summary>
/// 작업의 종료
/// </summary>
internal void ReleaseResources() {
// Nothing is cancelled here. Any exception is swallowed, and one thrown by the task's Dispose
// skips disposing the source.
try {
if (CurrentTask != null) {
CurrentTask.Dispose();
CurrentTask = null;
}
if (CancellationSource != null) {
CancellationSource.Dispose();
CancellationSource = null;
}
}
catch {
}
}
}
