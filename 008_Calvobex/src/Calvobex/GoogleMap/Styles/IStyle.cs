namespace Calvobex.GoogleMap.Styles
{
    /// <summary>
    /// A line style of a polyline (arrow or dash).
    /// </summary>
    public interface IStyle
    {
    }
}
