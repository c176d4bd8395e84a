/*
 * Wraps one RALROZA.Model UserFormDefinition, which is null until assigned.
 */
namespace RALROZA.Controllers.DTO.Community;

using RALROZA.Model;

public class UserFormDefinitionGetR
{
    public UserFormDefinition UserFormDefinition
    {
        get;
        set;
    }
}
