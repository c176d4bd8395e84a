/*
 * Request type whose only member is an integer Id.
 */
namespace RALROZA.Controllers.DTO.Library
{
	public class TitleInfoRequest
	{
		public int Id { get; set; }
	}
}
