/*
 * Carries one string, PersistentDoc, with no format check here.
 */
namespace RALROZA.Controllers.DTO.Content;

public class ConvertPersistentDoc
{
    public string PersistentDoc
    {
        get;
        set;
    }
}
