/*
 * Wraps a settable sequence of IAnnouncementAttachment items; Attachments stays null until
 * something assigns it.
 */
namespace RALROZA.Controllers.DTO.Announcement;

using global::Common.Announcement;
using System.Collections.Generic;
using System.Reflection.Metadata;

public class GetAnnouncementAttachmentsR
{
    public IEnumerable<IAnnouncementAttachment> Attachments { get; set; }
}
