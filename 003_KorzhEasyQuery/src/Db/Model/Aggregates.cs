/*
 * Builds containers of aggregate values for a manager's result columns from aggregation settings.
 */
using System.Collections.Generic;
using EasyData;
using EasyData.Aggregation;

namespace Korzh.EasyQuery.Services
{
    /// <summary>
    /// Lets code that builds aggregate containers read the manager, the result columns and the
    /// aggregation settings without depending on the concrete builder class.
    /// </summary>
    public interface IAggregatesContainerBuilder
    {
        EasyQueryManager Manager { get; }
        IReadOnlyList<EasyDataCol> Columns { get; }
        AggregationSettings Settings { get; }
    }

    public class AggregatesContainerBuilder : IAggregatesContainerBuilder
    {
        /// <summary>
        /// Stores the three arguments exactly as given, with no null checks and no copy of the
        /// column list, so later changes to that list show through Columns.
        /// </summary>
        public AggregatesContainerBuilder(EasyQueryManager manager, IReadOnlyList<EasyDataCol> columns, AggregationSettings settings)
        {
            Manager = manager;
            Columns = columns;
            Settings = settings;
        }

        public EasyQueryManager Manager { get; }
        public IReadOnlyList<EasyDataCol> Columns { get; }
        public AggregationSettings Settings { get; }
    }
}
