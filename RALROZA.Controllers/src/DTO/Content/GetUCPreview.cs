/*
 * Carries two settable ints, AnnotationId and FavouriteId, and checks neither.
 */
namespace RALROZA.Controllers.DTO.Content;

public class GetUCPreview
{
    public int AnnotationId
    {
        get;
        set;
    }

    public int FavouriteId
    {
        get;
        set;
    }
}
