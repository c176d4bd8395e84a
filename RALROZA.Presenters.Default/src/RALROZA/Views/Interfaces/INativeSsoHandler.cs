using System.Threading.Tasks;

namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// The platform's single sign-on window. Each call returns the signed-in account, or null when
    /// the sign-in failed or was cancelled.
    /// </summary>
    public interface INativeSsoHandler
    {
        Task<AuthenticatedUser> SsoLoginXamarinAsync(string tenantId);

        /// <summary>
        /// The desktop sign-in; a platform with a single interactive sign-in uses that one.
        /// </summary>
        Task<AuthenticatedUser> SsoLoginWindowsAsync(string tenantId) => SsoLoginXamarinAsync(tenantId);
    }
}
