/*
 * Declares an empty class with no members or behavior.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class AnnouncementsGetAll
{
}
