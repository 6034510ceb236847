/*
 * Returns RequestedName unchanged when no project portal already uses it, otherwise appends "
 * (1)", " (2)" and so on until a name is free. Names are compared trimmed and case-insensitively,
 * so "Pump " clashes with "pump". If "Pump" and "Pump (1)" exist, the result is "Pump (2)".
 */
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class NextUsablePortalNameQuery : Query<string>
    {
        public string RequestedName{get;set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var result = RequestedName;
            var i = 1;
            while (GetPortalNameDuplicates(result).Any())
            {
                result = $"{RequestedName} ({i++})";
            }
            Result = result;
        }

        private System.Collections.Generic.IEnumerable<PortalInfoViewModel> GetPortalNameDuplicates(string name)
        {
            return Project.Portals.Where(x => x.Name.Trim().Equals(name.Trim(), System.StringComparison.InvariantCultureIgnoreCase)).ToArray();
        }
    }
}
