/*
 * Record pairing a user id and a title id with a favourite flag.
 */
namespace RALROZA.Controllers.DTO.Library
{
    public class FavouriteTitle
    {
        public int UserId { get; set; }

        public int TitleId { get; set; }

        public bool IsFavourite { get; set; }
    }
}
