/*
 * Pairs an int TitleId with a bool IsFavourite; each keeps its type default when not set.
 */
namespace RALROZA.Controllers.DTO.FavouriteTitle;


using Model.Interfaces.Content;
using Newtonsoft.Json;

public class FavouriteTitleCreate
{
    public int TitleId
    {
        get;
        set;
    }

    public bool IsFavourite
    {
        get;
        set;
    }
}
