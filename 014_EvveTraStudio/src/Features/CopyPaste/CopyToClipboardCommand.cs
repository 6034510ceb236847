using EvveTra.Studio.Core.Commands;
using System.Windows;
using Newtonsoft.Json;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// Format is the key later used to read the data back, so copy and paste must use the same
    /// string. An object is placed as its JSON text, which the clipboard keeps without the binary
    /// serialiser that .NET no longer has; ClipboardItemQuery reads it back.
    /// </summary>
    public class CopyToClipboardCommand : Command
    {
        public object ObjectToCopy { get; set; }

        public string Format { get; set; }

        public bool LeaveDataOnApplicationExit { get; set; }

        public override void Execute()
        {
            var data = new DataObject(Format, ObjectToCopy as string ?? JsonConvert.SerializeObject(ObjectToCopy));
            // The second argument decides whether the data survives this process exiting.
            Clipboard.SetDataObject(data, LeaveDataOnApplicationExit);
        }
    }
}
