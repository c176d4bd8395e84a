/*
 * Carries one settable int, FormType, with no range check.
 */
namespace RALROZA.Controllers.DTO.Community;

public class UserFormDefinitionGet
{
    public int FormType
    {
        get;
        set;
    }
}
