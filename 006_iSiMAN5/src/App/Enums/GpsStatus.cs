/*
 * Tracks whether GPS is off, still initializing, or on.
 */
namespace iSiMAN5.App.Enums
{
    public enum GpsStatus
    {
        Off,
        Initializing,
        On
    }
}
