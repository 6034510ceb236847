using EvveTra.Studio.Core.Commands;
using System.Windows;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// Format is the key later used to read the data back, so copy and paste must use the same
    /// string.
    /// </summary>
    public class CopyToClipboardCommand : Command
    {
        public object ObjectToCopy { get; set; }

        public string Format { get; set; }

        public bool LeaveDataOnApplicationExit { get; set; }

        public override void Execute()
        {
            var data = new DataObject(Format, ObjectToCopy);
            // The second argument decides whether the data survives this process exiting.
            Clipboard.SetDataObject(data, LeaveDataOnApplicationExit);
        }
    }
}
