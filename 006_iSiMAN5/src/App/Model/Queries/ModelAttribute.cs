/*
 * Holds per-attribute settings keyed by id: exclusion, excluded operators, a custom function and
 * list-value editor options.
 */
namespace iSiMAN5.App.Model.Queries
{
    class ModelAttribute : AttributeBase
    {

        public ModelAttribute(string id, string localizationKey = null, string localizationParameter = null)
        {
            Id = id;
            // The id doubles as the localization key when none is passed.
            _localizationKey = localizationKey ?? id;
            _localizationParameter = localizationParameter;
        }

        public bool Exclude { get; set; }
        public ListValueEditorOptions ListValueEditorOptions { get; set; }

        public string ExcludedOperators { get; set; }

        public string CustomFunc { get; set; }
    }
}
