/*
 * Holds one string, Url, which is null until assigned and has no format check.
 */
namespace RALROZA.Controllers.DTO.Content;

public class CreateExternalLinkR
{
    public string Url
    {
        get;
        set;
    }
}
