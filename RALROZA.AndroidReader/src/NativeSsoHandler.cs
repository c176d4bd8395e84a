/*
 * Signs a user in through MSAL and returns an AuthenticatedUser holding the account's username and
 * ID token. Both login methods first build a new public client application. They then try a silent
 * token for the first cached account. When MSAL raises MsalUiRequiredException, they fall back to
 * an interactive prompt parented to AndroidReaderApplication.ParentWindow. The tenant-scoped
 * method pins the client to a given tenant, while the saved variant builds without one. ClientId
 * must be set before either call, since it feeds both the builder and the redirect URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Identity.Client;

using RALROZA.Views.Interfaces;

namespace RALROZA.AndroidReader
{
	class NativeSsoHandler : INativeSsoHandler
    {

        /// <summary>
        /// Replaced on every login call, so it holds the client built by the most recent one.
        /// </summary>
        public IPublicClientApplication publicClientApplication;

        public string ClientId { get; set; }
        /// <summary>
        /// Set at the end of each login call to whether a user was produced.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        public string[] Scopes = { "profile", "User.Read" };
        public string IosKeychainSecurityGroup = "com.dalvero";

        public string GraphUrl = "https://graph.microsoft.com/v1.0/me";


        public NativeSsoHandler()
        {

        }

		public async Task<AuthenticatedUser> SsoLoginXamarinAsync(string tenantId)
        {
            AuthenticatedUser authenticatedUser = null;

            publicClientApplication = PublicClientApplicationBuilder.Create(ClientId)
                .WithIosKeychainSecurityGroup(IosKeychainSecurityGroup)
                .WithTenantId(tenantId)
                .WithRedirectUri($"msal{ClientId}://auth")
                .Build();

            // This call sits outside the try, so a failure while reading the cache reaches the
            // caller instead of being logged.
            IEnumerable<IAccount> accounts = await publicClientApplication.GetAccountsAsync();
            try
            {
                // This is null when the cache holds no account; silent sign-in then cannot succeed
                // and the interactive branch below takes over.
                IAccount firstAccount = accounts.FirstOrDefault();
                AuthenticationResult authResult = await publicClientApplication
                           .AcquireTokenSilent(Scopes, firstAccount)
                           .ExecuteAsync();
                authenticatedUser = new AuthenticatedUser(authResult.Account.Username, authResult.IdToken);
            }
            catch (MsalUiRequiredException ex)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                try
                {

                    // Shows the sign-in UI over the current parent window; any failure here,
                    // including the user backing out, is only logged and leaves the result null.
                    AuthenticationResult authResult = await publicClientApplication.AcquireTokenInteractive(Scopes)
                        .WithParentActivityOrWindow(AndroidReaderApplication.ParentWindow)
                       .ExecuteAsync();
                    authenticatedUser = new AuthenticatedUser(authResult.Account.Username, authResult.IdToken);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine(exc);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
            }
            // A null result means not logged in, whichever branch failed.
            IsLoggedIn = authenticatedUser != null;
            return authenticatedUser;
        }

        public async Task<AuthenticatedUser> SsoLoginXamarinSavedAsync()
        {
            AuthenticatedUser authenticatedUser = null;

            // Same flow as the method above, except that no tenant id is passed to the builder.
            publicClientApplication = PublicClientApplicationBuilder.Create(ClientId)
                .WithIosKeychainSecurityGroup(IosKeychainSecurityGroup)
                .WithRedirectUri($"msal{ClientId}://auth")
                .Build();

            IEnumerable<IAccount> accounts = await publicClientApplication.GetAccountsAsync();
            try
            {
                IAccount firstAccount = accounts.FirstOrDefault();
                AuthenticationResult authResult = await publicClientApplication
                           .AcquireTokenSilent(Scopes, firstAccount)
                           .ExecuteAsync();
                authenticatedUser = new AuthenticatedUser(authResult.Account.Username, authResult.IdToken);
            }
            catch (MsalUiRequiredException ex)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                try
                {

                    AuthenticationResult authResult = await publicClientApplication.AcquireTokenInteractive(Scopes)
                         .WithParentActivityOrWindow(AndroidReaderApplication.ParentWindow)
                       .ExecuteAsync();
                    authenticatedUser = new AuthenticatedUser(authResult.Account.Username, authResult.IdToken);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine(exc);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
            }
            IsLoggedIn = authenticatedUser != null;
            return authenticatedUser;
        }
	}
}
