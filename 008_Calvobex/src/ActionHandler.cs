/// <summary>
/// Parameterless callback with the same signature as SimpleEventHandler.
/// </summary>
internal delegate void ActionHandler();
