/*
 * Wraps a settable sequence of IAnnouncementViewModel items; the property stays null until
 * something assigns it.
 */
namespace RALROZA.Controllers.DTO.Announcement;

using global::Interfaces.Model.Announcement;
using System.Collections.Generic;

public class AnnouncementsGetAllR
{
    public IEnumerable<IAnnouncementViewModel> Announcements { get; set; }
}
