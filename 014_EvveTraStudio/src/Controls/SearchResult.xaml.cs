/*
 * Keeps the latest SearchResultViewModel data context, and on a double-click in the result list
 * asks it to locate the connections of each selected result in the schema.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.SearchResult;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for SearchResult.xaml
    /// </summary>
    public partial class SearchResult
    {
        private SearchResultViewModel _viewModel;

        public SearchResult()
        {
            InitializeComponent();
            DataContextChanged += SearchResult_DataContextChanged;
        }

        private void SearchResult_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context of another type leaves the previously stored view model in place.
            var searchResult = e.NewValue as SearchResultViewModel;
            if (searchResult != null)
            {
                _viewModel = searchResult;
            }
        }

        private void SearchResultList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListBox;
            // Events from anything other than a ListBox are ignored.
            if (listView == null)
            {
                return;
            }

            // Each selected SearchResultData with non-null Connections triggers its own
            // FindConnectionsInSchema call, passing the connections as an array; items of other
            // types are skipped.
            foreach (var item in listView.SelectedItems)
            {
                if (item is SearchResultData result)
                {
                    if (result.Connections != null)
                    {
                        _viewModel.FindConnectionsInSchema(result.Connections.ToArray());
                    }
                }
            }
        }
    }
}
