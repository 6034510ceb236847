/*
 * Ranks type-201 units above all others and treats the rest as equal, so a stable descending sort
 * lists type-201 units first.
 */
using System.Collections.Generic;

namespace EvveTra.Switching.Services.EvveTraId;

public class Sp8FirstUnitOrderComparer : IComparer<EvveTraIdUnitSetting>
{
    public int Compare(EvveTraIdUnitSetting x, EvveTraIdUnitSetting y)
    {
        if (x.TypeId == y.TypeId)
            return 0;

        if (x.TypeId == 201)
            return 1;

        if (y.TypeId == 201)
            return -1;

        return 0;
    }
}
