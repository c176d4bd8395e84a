using System.Collections.Generic;

namespace Model.Announcement
{
    using Common.Announcement;
    using global::Interfaces.Model.Announcement;
    using RALROZA.Model;

    /// <summary>
    /// An announcement as the announcements page lists it: the stored announcement, its score, its tags
    /// and how many comments and attachments it has.
    /// </summary>
    public class AnnouncementViewModel : IAnnouncementViewModel
    {
        public Announcement Announcement { get; set; }

        public int Score { get; set; }

        public List<Tag> Tags { get; set; }

        public int NumberOfComments { get; set; }

        public int NumberOfAttachments { get; set; }
    }
}
