/*
 * Holds one settable long, VersionId, with no logic or validation of its own.
 */
namespace RALROZA.Controllers.DTO.Action;

public class ActionDelete
{
    public long VersionId
    {
        get;
        set;
    }
}
