/*
 * Carries no data; its type alone selects the settings query.
 */
namespace EvveTra.Studio.Features.InsertSnippet
{
    public class InsertSnippetSettingsQuery
    {
    }
}
