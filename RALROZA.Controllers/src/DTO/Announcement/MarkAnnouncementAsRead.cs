/*
 * Carries one Guid, AnnouncementRef, typed as a Guid unlike the string references in sibling
 * classes.
 */
namespace RALROZA.Controllers.DTO.Announcement;
using System;

public class MarkAnnouncementAsRead
{
    public Guid AnnouncementRef
    {
        get;
        set;
    }
}
