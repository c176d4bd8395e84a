/*
 * Declares an empty internal class, visible only inside its own assembly.
 */
using Newtonsoft.Json;

namespace RALROZA.Controllers.DTO.FavouriteTitle;

using RALROZA.Model.Interfaces.Content;

internal class FavouriteTitleDelete
{
}
