namespace EvveTra.Studio.Core.Queries
{
    /// <summary>Runs a query's own Execute() and gives its Result.</summary>
    public class QueryExecutor : IQueryExecutor
    {
        public TResult ExecuteQuery<TResult>(Query<TResult> query)
        {
            query.queryExecutor = this;
            query.Execute();
            return query.Result;
        }
    }
}
