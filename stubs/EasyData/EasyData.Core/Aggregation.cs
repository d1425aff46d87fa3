// Stand-in for the package EasyData.Core, which is not served here: the aggregation settings of a
// query (groups, aggregates, totals), read from the query's inner data.
using System.Collections.Generic;
using System.Linq;

namespace EasyData.Aggregation
{
    public class DataGroup
    {
        public string Name { get; set; }
        public List<string> Columns { get; set; } = new List<string>();
    }

    public class AggregateDescriptor
    {
        public string ColId { get; set; }
        public string FuncId { get; set; }
    }

    public class AggregationSettings
    {
        public List<DataGroup> Groups { get; set; } = new List<DataGroup>();
        public List<AggregateDescriptor> Aggregates { get; set; } = new List<AggregateDescriptor>();
        public bool UseGrandTotals { get; set; }
        public bool UseRecordCount { get; set; }
        public bool CaseSensitiveGroups { get; set; }

        public bool HasGroups => Groups.Count > 0;
        public bool HasAggregates => Aggregates.Count > 0;
        public bool HasGrandTotals => UseGrandTotals;
        public bool HasRecordCount => UseRecordCount;
        /// <summary>True when there is anything to aggregate: groups, or totals over aggregates or counts.</summary>
        public bool HasAggregationData => HasGroups || (HasGrandTotals && (HasAggregates || HasRecordCount));
    }
}
