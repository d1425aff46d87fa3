/*
 * Outcome kinds of a hit test, from no overlap to full containment.
 */
namespace CalroNia.Wpf.Designer.Enums
{
    public enum HitTestResult
    {
        None,
        Intersects,
        Contains,
        Inside
    }
}
