/*
 * Carries one settable int, HeadId, with no attributes or checks applied to it.
 */
using Newtonsoft.Json;

namespace RALROZA.Controllers.DTO.Content;


public class HeadExists
{
    public int HeadId
    {
        get;
        set;
    }
}
