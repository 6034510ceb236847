using System.Collections.Generic;
using EvveTra.Switching.Core;

namespace EvveTra.Switching.Services.EvveTraId;

/// <summary>
/// Orders units of type 201 above all others; other types compare equal.
/// </summary>
public class Sp8FirstUnitOrderComparer : IComparer<EvveTraIdUnitSetting>
{
    public int Compare(EvveTraIdUnitSetting x, EvveTraIdUnitSetting y)
    {
        if (x.TypeId == y.TypeId)
            return 0;

        if (x.TypeId == ProductCodes.Sp8)
            return 1;

        if (y.TypeId == ProductCodes.Sp8)
            return -1;

        return 0;
    }
}
