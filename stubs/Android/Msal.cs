// Stand-in for the Android host (not the real API): the members of MSAL's Android build that 001 calls.
// The Microsoft sign-in service cannot be reached here: the interactive sign-in asks the host (SignInWindow.Account,
// the account the user signs in with, null = the user cancels) and gets the id token from the sign-in service
// stand-in (SignInWindow.Service, GET signin/token?user=<account>). Signed-in accounts are cached for the silent calls.
using System.Collections.Concurrent;

namespace Android.StandIn
{
    public static class SignInWindow
    {
        /// <summary>The sign-in service (the publisher server stand-in's base URL); null: no network.</summary>
        public static Uri Service { get; set; }

        /// <summary>The account the user signs in with in the sign-in window; null: the user closes the window.</summary>
        public static string Account { get; set; }
    }
}

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        /// <summary>No system browser returns a sign-in result here, so there is nothing to continue.</summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
        }
    }

    public interface IAccount
    {
        string Username { get; }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    public sealed class PublicClientApplicationBuilder
    {
        private string clientId;

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder { clientId = clientId };

        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;

        public PublicClientApplicationBuilder WithTenantId(string tenantId) => this;

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;

        public IPublicClientApplication Build() => new PublicClientApplication(clientId);
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(IAccount account, string idToken)
        {
            Account = account;
            IdToken = idToken;
        }

        public IAccount Account { get; }

        public string IdToken { get; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage) => ErrorCode = errorCode;

        public string ErrorCode { get; }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly PublicClientApplication application;
        private readonly IAccount account;

        internal AcquireTokenSilentParameterBuilder(PublicClientApplication application, IAccount account)
        {
            this.application = application;
            this.account = account;
        }

        /// <summary>A token for an account signed in before; with none, the user has to sign in.</summary>
        public Task<AuthenticationResult> ExecuteAsync()
        {
            if (account == null || !application.IsCached(account))
                throw new MsalUiRequiredException("user_null", "No account or login hint was passed to the AcquireTokenSilent call.");
            return application.TokenAsync(account.Username);
        }
    }

    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication application;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application) => this.application = application;

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;

        /// <summary>The sign-in window: the account the user signs in with, or a cancellation.</summary>
        public Task<AuthenticationResult> ExecuteAsync()
        {
            string account = Android.StandIn.SignInWindow.Account;
            if (string.IsNullOrEmpty(account))
                throw new MsalClientException("authentication_canceled", "User canceled authentication.");
            return application.TokenAsync(account);
        }
    }

    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        // Accounts signed in on this device, by client id (MSAL keeps its token cache per app registration).
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, IAccount>> Cache = new();
        private static readonly HttpClient Http = new HttpClient();
        private readonly ConcurrentDictionary<string, IAccount> accounts;

        internal PublicClientApplication(string clientId) => accounts = Cache.GetOrAdd(clientId ?? "", _ => new ConcurrentDictionary<string, IAccount>(StringComparer.OrdinalIgnoreCase));

        public Task<IEnumerable<IAccount>> GetAccountsAsync() => Task.FromResult<IEnumerable<IAccount>>(accounts.Values.ToList());

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) => new AcquireTokenSilentParameterBuilder(this, account);

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this);

        internal bool IsCached(IAccount account) => accounts.ContainsKey(account.Username);

        /// <summary>An id token for the account from the sign-in service; the account is then cached.</summary>
        internal async Task<AuthenticationResult> TokenAsync(string username)
        {
            Uri service = Android.StandIn.SignInWindow.Service ?? throw new MsalClientException("network_not_available", "The sign-in service cannot be reached.");
            HttpResponseMessage response = await Http.GetAsync(new Uri(service, "signin/token?user=" + Uri.EscapeDataString(username)));
            string body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new MsalUiRequiredException("invalid_grant", body);
            IAccount account = accounts.GetOrAdd(username, name => new Account(name));
            return new AuthenticationResult(account, body.Trim());
        }

        private sealed record Account(string Username) : IAccount;
    }
}
