namespace EvveTra.Studio.Core.Queries
{
    /// <summary>
    /// A self-contained question: it holds its input in its properties and sets Result in
    /// Execute(). Unset, the result is default(TResult).
    /// </summary>
    public abstract class Query<TResult>
    {
        internal IQueryExecutor queryExecutor;

        public TResult Result { get; protected set; }

        public abstract void Execute();

        protected TOther ExecuteQuery<TOther>(Query<TOther> query)
        {
            return (queryExecutor ?? new QueryExecutor()).ExecuteQuery(query);
        }
    }
}
