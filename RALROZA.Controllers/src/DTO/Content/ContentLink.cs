/*
 * Pairs a string Action with an untyped object Target; nothing here constrains the shape of
 * Target.
 */
namespace RALROZA.Controllers.DTO.Content;

public class ContentLink
{
    public string Action
    {
        get;
        set;
    }

    public object Target
    {
        get;
        set;
    }
}
