using System.Windows;
using EvveTra.Studio.Core.Queries;
using Newtonsoft.Json;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// The clipboard's data in the given format as T; null (default) when the clipboard holds
    /// none. Data that arrives as text is read as the JSON of T.
    /// </summary>
    public class ClipboardItemQuery<T> : Query<T> where T : class
    {
        public string Format { get; set; }

        public override void Execute()
        {
            if (!Clipboard.ContainsData(Format))
            {
                return;
            }

            var data = Clipboard.GetData(Format);
            Result = data as T ?? (data is string json ? JsonConvert.DeserializeObject<T>(json) : null);
        }
    }
}
