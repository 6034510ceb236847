/*
 * Sets each given property's Value back to its Info.DefaultValue. Properties starts as an empty
 * sequence, so running the command without assigning it changes nothing.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Commands
{
    public class ResetPropertyValuesToDefaultCommand : Command
    {
        public IEnumerable<PropertyViewModel> Properties { get; set; }

        public ResetPropertyValuesToDefaultCommand()
        {
            Properties = Enumerable.Empty<PropertyViewModel>();
        }

        public override void Execute()
        {
            foreach (var property in Properties)
            {
                property.Value = property.Info.DefaultValue;
            }
        }
    }
}
