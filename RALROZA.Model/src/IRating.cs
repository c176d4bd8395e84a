namespace RALROZA.Model
{
    /// <summary>
    /// One user's rating of one announcement.
    /// </summary>
    public interface IRating
    {
        long UserId { get; set; }

        long AnnouncementId { get; set; }

        short Value { get; set; }
    }
}
