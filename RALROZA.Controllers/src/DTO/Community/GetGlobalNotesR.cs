/*
 * Wraps a settable sequence of GlobalNoteViewModel items, which is null until assigned.
 */
namespace RALROZA.Controllers.DTO.Community;

using System.Collections.Generic;

using RALROZA.Common;

public class GetGlobalNotesR
{
    public IEnumerable<GlobalNoteViewModel> Notes
    {
        get;
        set;
    }
}
