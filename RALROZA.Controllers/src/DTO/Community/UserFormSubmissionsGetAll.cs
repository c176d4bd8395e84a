/*
 * Declares an empty class with no members or behavior.
 */
namespace RALROZA.Controllers.DTO.Community;

public class UserFormSubmissionsGetAll
{
}
