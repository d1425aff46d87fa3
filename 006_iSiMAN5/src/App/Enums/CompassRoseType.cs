/*
 * Lists the compass display choices: Arrow, ArrowN or Rose.
 */
namespace iSiMAN5.App.Enums
{
    public enum CompassRoseType
    {
        Arrow,
        ArrowN,
        Rose
    }
}
