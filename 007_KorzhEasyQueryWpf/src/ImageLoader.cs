/*
 * Serves the icons used by the query panel as bitmaps loaded from PNG files embedded in this
 * assembly.
 */
using System;
using System.Windows.Media.Imaging;

namespace Korzh.EasyQuery.Wpf {
    public class ImageLoader {
        /// <summary>
        /// Builds an absolute pack URI from the assembly's short name and Resources/{name}.png; for
        /// example, "ImgSelectAll" maps to Resources/ImgSelectAll.png. Every property read creates
        /// a new BitmapImage.
        /// </summary>
        private static BitmapImage GetImage(string name) => new BitmapImage(new Uri(string.Format("pack://application:,,,/{0};component/Resources/{1}.png", typeof(ImageLoader).Assembly.GetName().Name, name), UriKind.Absolute));
        /// <summary>
        /// Gets the image resource containing a plus sign. Uses for indicating Column section in query panel interface.
        /// </summary>
        public static BitmapImage ImgAddColumns { get { return GetImage("ImgAddColumns"); } }
        /// <summary>
        /// Gets the image resource containing a plus sign. Uses for indicating Condition section in query panel interface.
        /// </summary>
        public static BitmapImage ImgAddConditions { get { return GetImage("ImgAddConditions"); } }
        /// <summary>
        /// Gets the image resource containing some papers. Uses for indicating Select All button.
        /// </summary>
        public static BitmapImage ImgSelectAll { get { return GetImage("ImgSelectAll"); } }
        /// <summary>
        /// Gets the image resource containing a table. Uses for indicating Select None button.
        /// </summary>
        public static BitmapImage ImgSelectNone { get { return GetImage("ImgSelectNone"); } }
    }
}
