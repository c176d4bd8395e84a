namespace Interfaces.Model.Announcement
{
    /// <summary>
    /// An announcement as the announcements page lists it (with its score, tags and counts).
    /// </summary>
    public interface IAnnouncementViewModel
    {
    }
}
