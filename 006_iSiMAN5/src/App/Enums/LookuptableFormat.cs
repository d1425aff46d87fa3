/*
 * Which lookup-table text to show: the code, the description, or both.
 */
namespace iSiMAN5.App.Enums
{
    public enum LookuptableFormat
    {
        Code,
        Description,
        Both
    }
}
