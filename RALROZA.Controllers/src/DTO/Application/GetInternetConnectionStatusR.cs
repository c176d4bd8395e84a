/*
 * Reports connectivity through one bool, Online, which is false unless it is set.
 */
namespace RALROZA.Controllers.DTO.Application;

public class GetInternetConnectionStatusR
{
    public bool Online
    {
        get;
        set;
    }
}
