/*
 * Lists the installed printer names as Printer objects sorted by name. The query stays deferred
 * until ToArray runs, so GetPrinters must run before ApplySorting, which builds on the _printers
 * sequence.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Queries
{
    public class PrintersQuery : Query<PrintersQuery.Printer[]>
    {
        private IEnumerable<Printer> _printers;

        public override void Execute()
        {
            GetPrinters();
            ApplySorting();
            Result = _printers.ToArray();
        }

        private void GetPrinters()
        {
            this._printers = PrinterSettings.InstalledPrinters.Cast<string>().Select(x => new Printer { Name = x });
        }
        private void ApplySorting()
        {
            this._printers = _printers.OrderBy(x => x.Name);
        }

        public class Printer
        {
            public string Name { get; set; }
        }
    }
}
