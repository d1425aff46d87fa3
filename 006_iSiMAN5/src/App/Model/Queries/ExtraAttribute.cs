/*
 * Describes an extra entity attribute with its expression, tables, operators and list id; it is
 * virtual unless set otherwise.
 */
using System.Collections.Generic;


namespace iSiMAN5.App.Model.Queries
{
    class ExtraAttribute : AttributeBase
    {

        public ExtraAttribute(string id, string localizationKey = null, string localizationParameter = null)
        {
            Id = id;
            // Without a localization key the id serves as one, so new ExtraAttribute("Total") uses
            // the key "Total".
            _localizationKey = localizationKey ?? id;
            _localizationParameter = localizationParameter;
        }

        public bool IsVirtual { get; set; } = true;

        public string Operators { get; set; }
        public string Expression { get; set; }
        public List<string> Tables { get; set; }
        public string SqlListId { get; set; }
    }
}
