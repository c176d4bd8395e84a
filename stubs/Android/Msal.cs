// Stand-in for the Android host (not the real API): MSAL's Android-only AuthenticationContinuationHelper as 001 calls it.
namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        /// <summary>No system browser returns a sign-in result here, so there is nothing to continue.</summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
        }
    }
}
