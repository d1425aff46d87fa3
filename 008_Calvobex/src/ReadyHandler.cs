/// <summary>
/// Parameterless callback with no result, the same shape as SimpleEventHandler.
/// </summary>
internal delegate void ReadyHandler();
