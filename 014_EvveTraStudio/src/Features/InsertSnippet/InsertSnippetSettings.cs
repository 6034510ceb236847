/*
 * Holds the snippet file path and two copy options, produced by the settings query for the insert
 * handler.
 */
namespace EvveTra.Studio.Features.InsertSnippet
{
    public class InsertSnippetSettings
    {
        public string SnippetFilePath { get; set; }
        public bool CopyChannelAndUnitNames { get; set; }
        public bool DontCopyConnectionStrokeColors { get; set; }
    }
}
