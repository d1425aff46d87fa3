/*
 * Attributes that tune how entity classes and their properties appear in a model built from an
 * Entity Framework context: hidden or not, display name, where they can be used, order, and the
 * value list an attribute's conditions offer.
 */
using System;
using EasyData;

namespace Korzh.EasyQuery
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EqEntityAttribute : Attribute
    {
        public bool Ignore { get; set; }
        public string DisplayName { get; set; }
        public bool UseInConditions { get; set; } = true;
        public bool UseInResult { get; set; } = true;
        public bool UseInSorting { get; set; } = true;
        public int Index { get; set; } = int.MaxValue;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EqEntityAttrAttribute : Attribute
    {
        public bool Ignore { get; set; }
        public string DisplayName { get; set; }
        public string DisplayFormat { get; set; } = "";
        public bool UseInConditions { get; set; } = true;
        public bool UseInResult { get; set; } = true;
        public bool UseInSorting { get; set; } = true;
        public int Index { get; set; } = int.MaxValue;
    }

    /// <summary>Gives the property a list of values: a named custom list, the values of a lookup
    /// property of the referenced entity, or the rows of an SQL statement (by default the column's
    /// distinct values).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EqListValueEditorAttribute : Attribute
    {
        public string ListName { get; set; }
        public string LookupDisplayProperty { get; set; }
        public SortDirection LookupDisplayOrder { get; set; } = SortDirection.None;
        public string SQL { get; set; }
    }
}
