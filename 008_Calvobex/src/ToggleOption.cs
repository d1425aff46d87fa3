/// <summary>
/// Two-state switch where Off is zero, so a default value is Off.
/// </summary>
internal enum ToggleOption
{
    Off = 0,
    On = 1
}
