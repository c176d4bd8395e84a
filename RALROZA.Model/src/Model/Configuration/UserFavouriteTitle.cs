using SQLite;

namespace Model.Configuration
{
    /// <summary>
    /// A title a user has marked as favourite.
    /// </summary>
    public class UserFavouriteTitle
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int UserId { get; set; }

        public int TitleId { get; set; }

        public UserFavouriteTitle() { }

        public UserFavouriteTitle(int userId, int titleId)
        {
            UserId = userId;
            TitleId = titleId;
        }
    }
}
