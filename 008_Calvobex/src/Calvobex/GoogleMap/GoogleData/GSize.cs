/*
 * Holds an integer height and width pair; KmlMouseEvent uses it as the pixel offset of a KML mouse
 * event.
 */
namespace Calvobex.GoogleMap.GoogleData
{
    public class GSize
    {
        private int _height;
        private int _width;

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
    }
}
