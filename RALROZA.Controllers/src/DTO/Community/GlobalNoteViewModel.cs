/*
 * Pairs one IGlobalNote with a sequence of IGlobalNoteRange values; both types come from
 * RALROZA.Common and are fully qualified here.
 */
namespace RALROZA.Controllers.DTO.Community;

using System.Collections.Generic;

public class GlobalNoteViewModel
{
    public RALROZA.Common.IGlobalNote Note
    {
        get;
        set;
    }

    public IEnumerable<RALROZA.Common.IGlobalNoteRange> Ranges
    {
        get;
        set;
    }
}
