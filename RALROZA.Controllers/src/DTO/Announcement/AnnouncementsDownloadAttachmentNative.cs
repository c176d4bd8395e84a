/*
 * Carries one string reference, AnnouncementAttachmentRef, which nothing here checks for null or
 * format.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class AnnouncementsDownloadAttachmentNative
{
    public string AnnouncementAttachmentRef
    {
        get;
        set;
    }
}
