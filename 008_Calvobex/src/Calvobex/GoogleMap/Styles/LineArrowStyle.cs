/*
 * Holds one ArrowStyleOption as an IStyle whose equality and hash code come from that option
 * alone, so two arrow styles with the same option count as the same style.
 */
namespace Calvobex.GoogleMap.Styles
{
    /// <summary>
    /// 线箭头样式
    /// </summary>
    public class LineArrowStyle : IStyle
    {
        private ArrowStyleOption _option;
        public ArrowStyleOption Option
        {
            get { return _option; }
            set { _option = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="option">箭头样式</param>
        public LineArrowStyle(ArrowStyleOption option)
        {
            this.Option = option;
        }

        /// <summary>
        /// 重写等于比较方法
        /// </summary>
        /// <param name="obj">比较对象</param>
        /// <returns>比较结果</returns>
        public override bool Equals(object obj)
        {
            var style = obj as LineArrowStyle;
            // Null or any object that is not a LineArrowStyle is unequal here; 0 == 1 simply
            // evaluates to false.
            if (style == null) return (0 == 1);

            return (this.Option == style.Option);
        }

        /// <summary>
        /// hash值标识
        /// </summary>
        /// <returns>hash值</returns>
        public override int GetHashCode()
        {
            // Option is settable, so changing it while the style sits in a hash-based collection
            // changes this value.
            return this.Option.GetHashCode();
        }
    }
}
