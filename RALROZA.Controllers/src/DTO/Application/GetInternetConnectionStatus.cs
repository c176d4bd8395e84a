/*
 * Declares an empty class that holds no input values.
 */
namespace RALROZA.Controllers.DTO.Application;

public class GetInternetConnectionStatus
{
}
