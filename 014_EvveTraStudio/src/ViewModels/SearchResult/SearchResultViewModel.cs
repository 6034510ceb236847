using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Queries;

namespace EvveTra.Studio.ViewModels.SearchResult
{
    /// <summary>
    /// Tool window listing the references that the last "find all references" found; a row
    /// brings its connections into view in every designer that holds them.
    /// </summary>
    public class SearchResultViewModel : ToolWindowViewModel
    {
        public const string ToolContentId = "SearchResultTool";

        private readonly List<ConnectionReferencesResult> _results = new List<ConnectionReferencesResult>();

        public SearchResultViewModel(ProjectViewModel project)
        {
            Project = project;
            ContentId = ToolContentId;
            Title = "Search results";
            RegisterMessage<SearchResultMessage>(ShowResults);
        }

        private ProjectViewModel _project;

        /// <summary>
        /// A new project starts with an empty result list; the old list is tombstoned when its
        /// project closes and can take no more results.
        /// </summary>
        public ProjectViewModel Project
        {
            get { return _project; }
            set
            {
                _project = value;
                _results.Clear();
                SearchResults = new ViewModelCollectionProxy<SearchResultData, ConnectionReferencesResult>(
                    _results, d => d.Model, r => new SearchResultData(r));
                RaisePropertyChanged(() => SearchResults);
            }
        }

        public ViewModelCollectionProxy<SearchResultData, ConnectionReferencesResult> SearchResults { get; private set; }

        private void ShowResults(SearchResultMessage message)
        {
            SearchResults.Clear();
            foreach (var result in message.ConnectionReferencesResults ?? new ConnectionReferencesResult[0])
            {
                SearchResults.Add(new SearchResultData(result));
            }
        }

        /// <summary>
        /// Selects the given connections in each designer that shows some of them; the other
        /// designers lose their selection.
        /// </summary>
        public void FindConnectionsInSchema(Model.Connection[] connections)
        {
            if (Project?.SchemaDesigners == null)
            {
                return;
            }

            foreach (var designer in Project.SchemaDesigners)
            {
                var found = designer.Schema?.SchemaNodes.OfType<ConnectionViewModel>()
                    .Where(c => connections.Contains(c.Model))
                    .ToList();

                if (found != null && found.Any())
                {
                    designer.BringIntoView(found, true, true, true);
                }
                else
                {
                    designer.DeselectAll();
                }
            }
        }
    }
}
