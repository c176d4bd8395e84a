/*
 * Logout request with one InvalidateUser flag; the response is empty.
 */
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Controllers.DTO
{
    public class LoginLogout
    {
        public bool InvalidateUser { get; set; }
    }

    public class LoginLogoutR
    {

    }
}
