using System.Collections.Generic;
using EvveTra.Studio.Queries;

namespace EvveTra.Studio.ViewModels.SearchResult
{
    /// <summary>
    /// One row of the search result window: the parts of one found reference chain (nodes and
    /// signals, in the order found) and the connections that make it up.
    /// </summary>
    public class SearchResultData : ViewModelBase
    {
        public SearchResultData(ConnectionReferencesResult model)
        {
            Model = model;
        }

        public ConnectionReferencesResult Model { get; }

        public List<Model.Connection> Connections => Model.Connections;

        public List<ReferenceResult> Parts => Model.Result;
    }
}
