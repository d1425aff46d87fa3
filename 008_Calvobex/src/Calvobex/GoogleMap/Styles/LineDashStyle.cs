/*
 * Wraps one DashStyleOption as an IStyle and bases both Equals and GetHashCode on that option, so
 * dash styles are interchangeable whenever their options match under ==.
 */
namespace Calvobex.GoogleMap.Styles
{
    /// <summary>
    /// 虚线样式
    /// </summary>
    public class LineDashStyle : IStyle
    {
        private DashStyleOption _option;
        public DashStyleOption Option
        {
            get { return _option; }
            set { _option = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="option"></param>
        public LineDashStyle(DashStyleOption option)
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
            var style = obj as LineDashStyle;
            // The as-cast yields null both for null input and for objects of other types, so those
            // comparisons return false.
            if (style == null) return (0 == 1);

            return Option == style.Option;
        }

        /// <summary>
        /// hash值标识
        /// </summary>
        /// <returns>hash值</returns>
        public override int GetHashCode()
        {
            // Kept in step with Equals, since both read only Option.
            return Option.GetHashCode();
        }
    }
}
