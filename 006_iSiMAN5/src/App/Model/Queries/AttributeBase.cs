/*
 * Base for query attributes. It holds an id, index and data type, plus a title that is localized
 * on first read from a key and parameter that subclasses set.
 */
using System.Xml.Serialization;
using EasyData;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Model.Queries
{
    internal class AttributeBase
    {
        public string Id { get; protected set; }

        protected string _localizationKey;
        protected string _localizationParameter;
        private string _title;
        /// <summary>
        /// A title set directly takes precedence; setting it to null makes the next read localize
        /// again.
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                    _title = LocalizationHelper.GetLocalized(_localizationKey, _localizationParameter);
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        public int? Index { get; set; }
        public DataType? DataType { get; set; }
    }
}
