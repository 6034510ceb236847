/*
 * Returns a new SignalViewModel built from the info's model and the entry's type, tied to the
 * entry and its connectable schema node, with null as the last argument.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreateSignalCommand : Command<SignalViewModel>
    {
        public EntryViewModel Entry { get; set; }
        public SignalInfoViewModel Info { get; set; }

        public override void Execute()
        {
            Result = new SignalViewModel(new Signal(Info.Model, Entry.Type), Entry, Entry.ConnectableSchemaNode, null);
        }
    }
}
