/*
 * Declares an empty class with no members, so instances carry no data.
 */
namespace RALROZA.Controllers.DTO.Action;

public class ActionDeleteR
{
}
