namespace EvveTra.Studio.Core.Queries
{
    public interface IQueryExecutor
    {
        TResult ExecuteQuery<TResult>(Query<TResult> query);
    }
}
