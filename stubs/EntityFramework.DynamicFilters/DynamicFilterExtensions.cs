// Stand-in for the EntityFramework.DynamicFilters package (not served here). Only what the code
// calls: Filter (a property of an entity base type compared with a value read from the context)
// and EnableFilter (a switch read from the context). Query command trees get the predicate
// "property = @DynamicFilterParam_N OR @DynamicFilterParam_N+1 IS NOT NULL" on every scan of an
// entity set whose type derives from the filtered type; the values are set on each command from
// the executing context, so the filter follows the context's current value and switch.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Linq.Expressions;

namespace EntityFramework.DynamicFilters
{
    public static class DynamicFilterExtensions
    {
        internal class FilterDef
        {
            public string Name, Property, ValueParam, DisabledParam;
            public Type EntityType, ContextType;
            public Func<DbContext, object> Value;
            public Func<DbContext, bool> Enabled = ctx => true;
        }

        internal static readonly List<FilterDef> Filters = new List<FilterDef>();
        private static bool _registered;

        public static void Filter<TEntity, TProperty, TContext>(this DbModelBuilder modelBuilder, string filterName,
            Expression<Func<TEntity, TProperty>> path, Func<TContext, object> valueFunc) where TContext : DbContext
        {
            lock (Filters)
            {
                if (!_registered)
                {
                    _registered = true;
                    DbInterception.Add(new FilterInterceptor());
                }
                if (Filters.Any(f => f.Name == filterName)) return;
                int n = Filters.Count * 2 + 1;
                Filters.Add(new FilterDef
                {
                    Name = filterName,
                    Property = ((MemberExpression)path.Body).Member.Name,
                    EntityType = typeof(TEntity),
                    ContextType = typeof(TContext),
                    Value = ctx => valueFunc((TContext)ctx),
                    ValueParam = $"DynamicFilterParam_{n:000000}",
                    DisabledParam = $"DynamicFilterParam_{n + 1:000000}",
                });
            }
        }

        public static void EnableFilter<TContext>(this DbModelBuilder modelBuilder, string filterName, Func<TContext, bool> condition)
            where TContext : DbContext
        {
            lock (Filters)
            {
                var filter = Filters.FirstOrDefault(f => f.Name == filterName);
                if (filter != null) filter.Enabled = ctx => condition((TContext)ctx);
            }
        }
    }

    internal class FilterInterceptor : IDbCommandTreeInterceptor, IDbCommandInterceptor
    {
        public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
        {
            if (interceptionContext.OriginalResult.DataSpace != DataSpace.CSpace) return;
            if (!(interceptionContext.Result is DbQueryCommandTree tree)) return;
            var context = interceptionContext.DbContexts.FirstOrDefault();
            if (context == null) return;
            var filters = DynamicFilterExtensions.Filters.Where(f => f.ContextType.IsInstanceOfType(context)).ToList();
            if (filters.Count == 0) return;
            var objectItems = (ObjectItemCollection)((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace.GetItemCollection(DataSpace.OSpace);
            var query = tree.Query.Accept(new ScanVisitor(filters, objectItems));
            interceptionContext.Result = new DbQueryCommandTree(tree.MetadataWorkspace, tree.DataSpace, query, true, tree.UseDatabaseNullSemantics);
        }

        private class ScanVisitor : DefaultExpressionVisitor
        {
            private readonly List<DynamicFilterExtensions.FilterDef> _filters;
            private readonly ObjectItemCollection _objectItems;

            public ScanVisitor(List<DynamicFilterExtensions.FilterDef> filters, ObjectItemCollection objectItems)
            {
                _filters = filters;
                _objectItems = objectItems;
            }

            public override DbExpression Visit(DbScanExpression expression)
            {
                var entityType = expression.Target.ElementType as EntityType;
                if (entityType == null) return expression;
                var clrType = _objectItems.GetItems<EntityType>().Where(t => t.Name == entityType.Name)
                    .Select(t => _objectItems.GetClrType(t)).FirstOrDefault();
                DbExpression result = expression;
                foreach (var filter in _filters)
                {
                    // Before the object metadata is loaded, the type is looked up by name beside the filtered type.
                    clrType = clrType ?? filter.EntityType.Assembly.GetTypes().FirstOrDefault(t => t.Name == entityType.Name && filter.EntityType.IsAssignableFrom(t));
                    if (clrType == null || !filter.EntityType.IsAssignableFrom(clrType) || !entityType.Properties.Contains(filter.Property)) continue;
                    var binding = result.BindAs("Var_" + filter.ValueParam);
                    var property = binding.Variable.Property(filter.Property);
                    var value = property.ResultType.Parameter(filter.ValueParam);
                    var disabled = TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Boolean)).Parameter(filter.DisabledParam);
                    result = binding.Filter(property.Equal(value).Or(disabled.IsNull().Not()));
                }
                return result;
            }
        }

        private static void SetValues(DbCommand command, IEnumerable<DbContext> contexts)
        {
            var context = contexts.FirstOrDefault();
            if (context == null) return;
            foreach (var filter in DynamicFilterExtensions.Filters.Where(f => f.ContextType.IsInstanceOfType(context)))
            {
                foreach (DbParameter p in command.Parameters)
                {
                    var name = p.ParameterName.TrimStart('@', ':');
                    if (name == filter.ValueParam) p.Value = filter.Value(context);
                    else if (name == filter.DisabledParam) p.Value = filter.Enabled(context) ? DBNull.Value : (object)true;
                }
            }
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => SetValues(command, interceptionContext.DbContexts);
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => SetValues(command, interceptionContext.DbContexts);
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) => SetValues(command, interceptionContext.DbContexts);
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
    }
}
