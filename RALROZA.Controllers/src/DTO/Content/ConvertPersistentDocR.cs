/*
 * Holds one settable int, HeadId, and nothing else.
 */
namespace RALROZA.Controllers.DTO.Content;

public class ConvertPersistentDocR
{
    public int HeadId
    {
        get;
        set;
    }
}
