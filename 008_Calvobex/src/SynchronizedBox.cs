/// <summary>
/// Holds one value of any type and serializes every read and write through a private lock object.
/// Each single get or set is therefore whole, but a read followed by a write is not guarded as one
/// step.
/// </summary>
internal class SynchronizedBox<T0> {
private T0 storedValue;

private readonly object syncRoot;

internal T0 Value {
get {
object lockObject = syncRoot;
bool lockTaken = false;
try {
System.Threading.Monitor.Enter(lockObject, ref lockTaken);
return storedValue;
}
finally {
if (lockTaken) {
System.Threading.Monitor.Exit(lockObject);
}
}
}
set {
object lockObject = syncRoot;
bool lockTaken = false;
try {
System.Threading.Monitor.Enter(lockObject, ref lockTaken);
storedValue = value;
}
finally {
if (lockTaken) {
System.Threading.Monitor.Exit(lockObject);
}
}
}
}

internal SynchronizedBox(T0 initialValue) {
storedValue = initialValue;
syncRoot = new object();
}
}
