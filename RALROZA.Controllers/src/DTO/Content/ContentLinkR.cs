/*
 * Declares an empty class with no members or behavior.
 */
namespace RALROZA.Controllers.DTO.Content;

using Newtonsoft.Json;

public class ContentLinkR
{
}
