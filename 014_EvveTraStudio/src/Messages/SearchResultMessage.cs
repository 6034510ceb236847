using EvveTra.Studio.Queries;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Carries the references found for a connection to the search result window.
/// </summary>
public class SearchResultMessage
{
    public ConnectionReferencesResult[] ConnectionReferencesResults { get; set; }
}
