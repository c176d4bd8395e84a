/*
 * Adds nothing to NavigationRequest and only gives that base type this name here.
 */
namespace RALROZA.Controllers.DTO.Content;

using RALROZA.Utility;

public class ContentNavigation : NavigationRequest
{
}
