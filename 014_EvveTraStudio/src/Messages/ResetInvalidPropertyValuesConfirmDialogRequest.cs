using System.Collections.Generic;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the user whether the given hidden properties with changed values are reset to their
/// defaults.
/// </summary>
public class ResetInvalidPropertyValuesConfirmDialogRequest
{
    public IEnumerable<PropertyViewModel> Properties { get; set; }
}
