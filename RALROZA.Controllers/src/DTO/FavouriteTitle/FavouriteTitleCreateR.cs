/*
 * Wraps one IFavourite value, Favourite, which is null until assigned.
 */
using RALROZA.Model.Interfaces.UserContent;

namespace RALROZA.Controllers.DTO.FavouriteTitle;

public class FavouriteTitleCreateR
{
    public IFavourite Favourite
    {
        get;
        set;
    }
}
