/*
 * Edge-based rectangle, so width is Right minus Left: Left 10 and Right 50 give 40.
 */
namespace Calvobex.Lib.Shared.GdiPlus
{
    /// <summary>
    /// A rectangle given by the positions of its left, top, right and bottom edges.
    /// </summary>
    public struct Rect32
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
