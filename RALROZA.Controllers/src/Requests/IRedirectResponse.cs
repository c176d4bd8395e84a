/*
 * Pairs a settable redirect URL string with untyped object data that can have any shape.
 */
namespace RALROZA.Controllers.Requests;

public interface IRedirectResponse
{
    string RedirectUrl
    {
        get;
        set;
    }

    object RedirectData
    {
        get;
        set;
    }
}
