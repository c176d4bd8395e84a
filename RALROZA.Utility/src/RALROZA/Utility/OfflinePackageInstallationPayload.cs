/*
 * Carries a single message string and nothing else.
 */
namespace RALROZA.Utility
{
    public class OfflinePackageInstallationPayload
    {
        public string Message { get; set; }
    }
}
