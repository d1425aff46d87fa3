/*
 * Carries data-feature details from mouse and feature events to WinForms handlers. Four EventArgs
 * types add detail in steps. The simplest holds only the feature. The next ones add an index, a
 * control-relative pixel point and a geographic location, and the click type also adds the mouse
 * button. Each constructor stores its arguments through the public setters and validates nothing,
 * so null features and negative indexes pass through unchanged. Every property stays writable
 * after construction, so one handler can change what later handlers on the same event see.
 */
using System.Web;
using System.Windows.Forms;
using Calvobex.GoogleMap;
using System.Drawing;
using System.Xml.Serialization;
using System;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.Maps;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Events;


namespace Calvobex.GoogleMap.DataLayers.WindowsForms
{
    /// <summary>
    /// 数据要素事件参数。
    /// </summary>
    public class DataFeatureEventArgs : EventArgs
    {
        /// <summary>
        /// Backing field for DataFeature. It holds null when the constructor was given null.
        /// </summary>
        DataFeature dataFeature;

        /// <summary>
        /// 获取或设置数据要素。
        /// </summary>
        public DataFeature DataFeature
        {
            get
            {
                return this.dataFeature;
            }
            set
            {
                this.dataFeature = value;
            }
        }

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="dataFeature">数据要素。</param>
        public DataFeatureEventArgs(DataFeature dataFeature)
        {
            // Assigns through the setter rather than the field, so construction and later updates
            // share one write path.
            this.DataFeature = dataFeature;
        }
    }

    /// <summary>
    /// 数据要素鼠标点击事件参数。
    /// </summary>
    public class DataFeatureMouseClickEventArgs : EventArgs
    {
        /// <summary>
        /// Each field is set once by the constructor and can be replaced later through its
        /// property. The fields don't depend on each other, so changing DataFeature leaves
        /// DataFeatureIndex as it was.
        /// </summary>
        DataFeature dataFeature;
        int dataFeatureIndex;
        Point position;
        LatLng location;
        /// <summary>
        /// Only the click arguments have a button; the double-click and plain mouse arguments carry
        /// none.
        /// </summary>
        MouseButtonOption button;

        /// <summary>
        /// 获取或设置数据要素。
        /// </summary>
        public DataFeature DataFeature
        {
            get
            {
                return this.dataFeature;
            }
            set
            {
                this.dataFeature = value;
            }
        }

        /// <summary>
        /// 数据要素索引。
        /// </summary>
        public int DataFeatureIndex
        {
            get
            {
                // The index is stored as given, with no range check against any collection, so a
                // handler must check it before using it as a position.
                return this.dataFeatureIndex;
            }
            set
            {
                this.dataFeatureIndex = value;
            }
        }

        /// <summary>
        /// 获取或设置点击时鼠标指针的位置。该位置与 System.Windows.Forms.Control.Left、System.Windows.Forms.Control.Top 坐标有关。
        /// </summary>
        public Point Position
        {
            get
            {
                // Point is a System.Drawing struct, so the getter returns a copy, and the stored
                // position changes only through the setter.
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }
        /// <summary>
        /// 获取或设置点击时鼠标指针的地理位置。
        /// </summary>
        public LatLng Location
        {
            get
            {
                // Location is stored separately from Position, and neither is derived from the
                // other here.
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }
        /// <summary>
        /// 获取或设置点击鼠标所使用的按钮。
        /// </summary>
        public MouseButtonOption Button
        {
            get
            {
                // Holds whatever button value the caller passed. Nothing here limits it to a
                // single button.
                return this.button;
            }
            set
            {
                this.button = value;
            }
        }

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="dataFeature">数据要素。</param>
        /// <param name="dataFeatureIndex">数据要素索引。</param>
        /// <param name="position">点击鼠标时鼠标指针的位置。</param>
        /// <param name="location">点击鼠标时鼠标指针的地理位置。</param>
        /// <param name="button">点击鼠标所使用的按钮。</param>
        public DataFeatureMouseClickEventArgs(DataFeature dataFeature, int dataFeatureIndex, Point position, LatLng location, MouseButtonOption button)
        {
            // The order of these assignments doesn't matter, because each setter writes only its
            // own field.
            this.DataFeature = dataFeature;
            this.DataFeatureIndex = dataFeatureIndex;
            this.Position = position;
            this.Location = location;
            this.Button = button;
        }
    }

    /// <summary>
    /// 数据要素鼠标双击事件参数。
    /// </summary>
    public class DataFeatureMouseDoubleClickEventArgs : EventArgs
    {
        /// <summary>
        /// Same fields as the click arguments minus the button, so a double-click handler can't
        /// tell which mouse button was used.
        /// </summary>
        DataFeature dataFeature;
        int dataFeatureIndex;
        Point position;
        LatLng location;

        /// <summary>
        /// 获取或设置数据要素。
        /// </summary>
        public DataFeature DataFeature
        {
            get
            {
                return this.dataFeature;
            }
            set
            {
                this.dataFeature = value;
            }
        }

        /// <summary>
        /// 数据要素索引。
        /// </summary>
        public int DataFeatureIndex
        {
            get
            {
                return this.dataFeatureIndex;
            }
            set
            {
                this.dataFeatureIndex = value;
            }
        }

        /// <summary>
        /// 获取或设置双击时鼠标指针的位置。该位置与 System.Windows.Forms.Control.Left、System.Windows.Forms.Control.Top 坐标有关。
        /// </summary>
        public Point Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }

        /// <summary>
        /// 获取或设置双击时鼠标指针的地理位置。
        /// </summary>
        public LatLng Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="dataFeature">数据要素。</param>
        /// <param name="dataFeatureIndex">数据要素索引。</param>
        /// <param name="position">双击鼠标时鼠标指针的位置。</param>
        /// <param name="location">双击鼠标时鼠标指针的地理位置。</param>
        public DataFeatureMouseDoubleClickEventArgs(DataFeature dataFeature, int dataFeatureIndex, Point position, LatLng location)
        {
            // Fills all four fields. DataFeatureMouseEventArgs has the same shape but is a
            // distinct type, so one can't be passed where the other is expected.
            this.DataFeature = dataFeature;
            this.DataFeatureIndex = dataFeatureIndex;
            this.Position = position;
            this.Location = location;
        }
    }

    /// <summary>
    /// 数据要素鼠标事件参数。
    /// </summary>
    public class DataFeatureMouseEventArgs : EventArgs
    {
        /// <summary>
        /// Fields for general mouse events on a feature, laid out like the double-click arguments.
        /// </summary>
        DataFeature dataFeature;
        int dataFeatureIndex;
        Point position;
        LatLng location;

        /// <summary>
        /// 获取或设置数据要素。
        /// </summary>
        public DataFeature DataFeature
        {
            get
            {
                return this.dataFeature;
            }
            set
            {
                this.dataFeature = value;
            }
        }

        /// <summary>
        /// 数据要素索引。
        /// </summary>
        public int DataFeatureIndex
        {
            get
            {
                return this.dataFeatureIndex;
            }
            set
            {
                this.dataFeatureIndex = value;
            }
        }

        /// <summary>
        /// 获取或设置鼠标指针的位置。该位置与 System.Windows.Forms.Control.Left、System.Windows.Forms.Control.Top 坐标有关。
        /// </summary>
        public Point Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }

        /// <summary>
        /// 获取或设置鼠标指针的地理位置。
        /// </summary>
        public LatLng Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="dataFeature">数据要素。</param>
        /// <param name="dataFeatureIndex">数据要素索引。</param>
        /// <param name="position">鼠标位置。</param>
        /// <param name="location">鼠标地理位置。</param>
        public DataFeatureMouseEventArgs(DataFeature dataFeature, int dataFeatureIndex, Point position, LatLng location)
        {
            // Stores the four arguments unchanged, with no null or range checks.
            this.DataFeature = dataFeature;
            this.DataFeatureIndex = dataFeatureIndex;
            this.Position = position;
            this.Location = location;
        }
    }
}
