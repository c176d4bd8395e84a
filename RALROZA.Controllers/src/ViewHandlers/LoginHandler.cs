/*
 * Handles the "login/" routes: password or anonymous login, logout, and single sign-on. Each route
 * turns the request data into a LoginPresenter call and builds a response. Initialize must run
 * first, because it creates the one sync manager and the presenter that every route method uses.
 * On a status of OK or OkOffline, Login and SsoLogin take the same steps: create a library session
 * in AppSession, attach a store notification socket, and copy the user's permissions into both
 * that session and the result. Logout pauses the session's downloads, asks the presenter to log
 * out, then terminates the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Common.Communication;
using RALROZA.Common;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Views.Interfaces;

namespace RALROZA.Controllers.ViewHandlers
{
    public class LoginHandler : RouteHandler
    {
        /// <summary>
        /// Assigned in Initialize and null until then. All three routes call into it.
        /// </summary>
        LoginPresenter Presenter;
        RALROZA.Communication.ISyncManager SyncManager;

        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            // Created before the presenter because the presenter takes it as a constructor
            // argument. Guid.Empty is passed as the session identifier here, whereas
            // MigrationHandler parses the logged-in user's SessionUID.
            this.SyncManager = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Swift, Guid.Empty);
            // The configuration is created with a null user, unlike MigrationHandler, which passes
            // AuthorizedSession.User.
            Presenter = new LoginPresenter(App.CommonFactory.CreateConfiguration(null), this.SyncManager);
        }

        [ViewRoute("login/login", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response Login(Request<LoginLogin> request)
        {
            LoginLoginR result = new LoginLoginR();
            LoginLogin data = request.Data;

            // Computed once and passed to whichever presenter login runs below.
            var isOffline = App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable;
            // Starts as Unknown so the catch block can tell whether a presenter call had already
            // set a status. If the exception came first, the status becomes UnknownUser. If it
            // came during session setup after an OK, the OK is kept, but Session stays Guid.Empty.
            StatusCode status = StatusCode.Unknown;
            // Stays Guid.Empty unless login succeeds, so a failed result carries an empty session.
            Guid newSession = Guid.Empty;

            try
            {
                // Defaults to the app's own dimensions; only Swift takes the size sent in the
                // request.
                var width = App.AppWidth;
                var height = App.AppHeight;

                // On the web and the desktop apps, we don't use a fixed size
                if (App.Platform == Platform.Swift)
                {
                    width = data.Width;
                    height = data.Height;
                }

                IUser user = null;
                // Anonymous login needs both the request flag and the brand setting. If the
                // request asks for anonymous but the brand disables it, control falls through to
                // the username check, so an empty username then gives NoUserName.
                if (data.IsAnonymous && ActiveBrand.IsAnonymousEnabled)
                {
                    status = this.Presenter.LoginAnonymous(  width, 
                                        height,
                                        App.AppBranding.DeviceDescription,
                                        isOffline,
                                        ActiveBrand.BrandKey,
                                        ActiveBrand.GetPublisherRef(),
                                        AppSession.DeviceId,
                                        (AuthMethodType)ActiveBrand.AuthorizationMethod,
                                        (AuthProviderType)ActiveBrand.AuthorizationId,
                                        data.Token,
                                        ReaderApplication.Current.Platform.ToString(),
                                        ReaderApplication.Current.AppBranding.ShortAppVersion,
                                        out user);
                } 
                else if (string.IsNullOrWhiteSpace(data.Username))
                {
                    // No presenter call is made, and user stays null, so the success block below
                    // is skipped.
                    status = StatusCode.NoUserName;
                }
                else
                {
                    // RememberMe is honoured only if the brand allows it. AuthProviderType comes
                    // before AuthMethodType in this call, the reverse of the order used for
                    // LoginAnonymous.
                    status = this.Presenter.Login(  Guid.Empty,
                                                    data.Username,
                                                    data.Password,
                                                    width,
                                                    height,
                                                    App.AppBranding.DeviceDescription,
                                                    data.RememberMe && ActiveBrand.IsRememberMeAllowed,
                                                    isOffline,
                                                    false,
                                                    ActiveBrand.BrandKey,
                                                    (AuthProviderType)ActiveBrand.AuthorizationId,
                                                    (AuthMethodType)ActiveBrand.AuthorizationMethod,
                                                    AppSession.DeviceId,
                                                    data.Token,
                                                    ReaderApplication.Current.Platform.ToString(),
                                                    ReaderApplication.Current.AppBranding.ShortAppVersion,
                                                    out user);
                }

                // OkOffline counts as success too, so an offline login still gets a session, a
                // socket and permissions.
                if (status == StatusCode.OK || status == StatusCode.OkOffline)
                {
                    //Login was a success, the login Presenter cases user creation based on username and whether or not it's the anonymous login.
                    //Hence we will now receive the user to build our session
                    newSession = AppSession.CreateLibrarySession(user);
                    result.LibraryKey = ActiveBrand.BrandKey;

                    // The socket is stored on the new session, and its SocketId is returned so the
                    // client can match notifications to it.
                    AppSession.LoggedInSessions[newSession].StoreMessageSocket = AppSession.LoggedInSessions[newSession].CreateSocket("StoreNotificationSocket");
                    result.StoreSocketId = AppSession.LoggedInSessions[newSession].StoreMessageSocket.SocketId;

                    // Anonymous users get the literal name "Anonymous" instead of user.Value.
                    result.Username = user.IsAnonymous ? "Anonymous" : user.Value;
                    result.IsContentManipulationAllowed = App.GetIsContentManipulationAllowed(user);
                    result.IsLibraryDragAllowed = App.GetIsLibraryDragAndDropAllowed(user);

                    // Grab all permissions and store them in the session
                    this.Presenter.GetLocalUserPermissions(user.Id, AppSession.LoggedInSessions[newSession].DefaultPublisher, out IEnumerable<IPermission> permissions);
                    // The same permissions enumerable is stored on the session and also returned
                    // to the client.
                    AppSession.LoggedInSessions[newSession].UpdatePermissions(permissions);
                    result.UserPermissions = permissions;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the client still gets a normal
                // response built from the status.
                Log.Error(e.ToString());
                if (status == StatusCode.Unknown)
                {
                    status = StatusCode.UnknownUser;
                }
            }

            // ToLoginResult maps the status, together with the anonymous flag from the request, to
            // the client-facing result.
            result.Result = App.ToLoginResult(status, data.IsAnonymous);
            result.Session = newSession;
            return request.Response(result);
        }
        
        [ViewRoute("login/logout", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response Logout(Request<LoginLogout> request)
        {
            LoginLogoutR result = new LoginLogoutR();
            // An unknown session returns an empty result rather than an error.
            if (!AppSession.LoggedInSessions.ContainsKey(request.Session))
            {
                return request.Response(result);
            }

            LoginLogout data =  request.Data;
            // Loops until the session's ActiveDownloads is empty. Each pass sets IsPaused on every
            // download that is not already paused.
            while (AppSession.LoggedInSessions[request.Session].ActiveDownloads.Keys.Count > 0)
            {
                foreach (var pair in AppSession.LoggedInSessions[request.Session].ActiveDownloads.Where(y => !y.Value.Item1.IsPaused))
                {
                    pair.Value.Item1.IsPaused = true;
                }
            }

            // Logs out AuthorizedSession.User, which is not looked up from request.Session.
            this.Presenter.Logout(  AuthorizedSession.User, 
                                    data.InvalidateUser,
                                    AppSession.DeviceId);

            // Terminated only after the presenter logout, so the session still exists during that
            // call.
            AppSession.TerminateLibrarySession(request.Session);
            return request.Response(result);
        }

        [ViewRoute("login/ssoLogin", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response SsoLogin(Request<LoginLogin> request)
        {
            // The whole body is wrapped, so any failure, including the explicit throws below, ends
            // in the generic error response at the end.
            try
            {
                LoginLogin data = request.Data;
                LoginLoginR result = new LoginLoginR();
    
                var width = App.AppWidth;
                var height = App.AppHeight;
    
                // On the web and the desktop apps, we don't use a fixed size
                if (App.Platform == Platform.Swift)
                {
                    width = data.Width;
                    height = data.Height;
                }
                var isOffline = App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable;
    
                // Brands without Microsoft SSO are rejected by throwing, which the catch turns
                // into the generic error.
                if (!ActiveBrand.IsMicrosoftSsoEnabled)
                {
                    throw new ArgumentException("This brand doesn't allow for SSO logins!");
                }
    
                // Generate a token using the native sso - this instance is loaded with the correct clientId so we don't have to pass it around explicitly
                switch (App.Platform)
                {
                    case Platform.Windows:
                        // The handler is created with the application's Microsoft client id. A
                        // null handler means the platform cannot do SSO.
                        var nativeSso_wpf = App.PlatformFactory.CreateNativeSsoHandler(ReaderApplication.Current.MicrosoftSSODalveRoClientId);
                        if(nativeSso_wpf == null)
                        {
                            throw new ArgumentException("This platform can't handle SSO logins");
                        }
                        
                        // This call will pause the execution until the login window finishes or is closed
                        AuthenticatedUser user_wpf = nativeSso_wpf.SsoLoginWindowsAsync(ActiveBrand.MicrosoftTenantOverride).Result;
                        // A null user means the login window failed or was closed.
                        if(user_wpf == null)
                        {
                            throw new Exception("The SSO login failed or was cancelled");
                        }
                        
                        // The SSO result is written into the request data, so the shared LoginSso
                        // call below reads it. Password carries the id token, not a password.
                        data.Username = user_wpf.UserName;
                        data.Password = user_wpf.IdToken;
    
                        break;
                    case Platform.Apple:
                    case Platform.Android:
                    case Platform.Xamarin:
                        // The same steps as the Windows case, but through the Xamarin login
                        // method; .Result blocks until the login window is done.
                        var nativeSso_xamarin = App.PlatformFactory.CreateNativeSsoHandler(ReaderApplication.Current.MicrosoftSSODalveRoClientId);
                        if(nativeSso_xamarin == null)
                        {
                            throw new ArgumentException("This platform can't handle SSO logins");
                        }
                        
                        // This will pause the execution until the login window finishes or is closed. Due to misbehaving async code this needs to be blocking
                        AuthenticatedUser user = nativeSso_xamarin.SsoLoginXamarinAsync(ActiveBrand.MicrosoftTenantOverride).Result;
                        if(user == null)
                        {
                            throw new Exception("The SSO login failed or was cancelled");
                        }
                        
                        data.Username = user.UserName;
                        data.Password = user.IdToken;
    
                        break;
                    // On the web, Username and Password (the token) are used as sent. Any platform
                    // not listed here also leaves data unchanged.
                    case Platform.Web:
                        // Token is already in the data object..
                        break;
                }
    
                IUser ssoUser;
                // The token reaches LoginSso through data.Password.
                StatusCode status = this.Presenter.LoginSso(Guid.Empty,
                                                            data.Username,
                                                            width,
                                                            height,
                                                            App.AppBranding.DeviceDescription,
                                                            data.RememberMe && ActiveBrand.IsRememberMeAllowed,
                                                            isOffline,
                                                            ActiveBrand.BrandKey,
                                                            AppSession.DeviceId,
                                                            data.Password, // This is the Token
                                                            ActiveBrand.GetPublisherRef(),
                                                            ActiveBrand.MicrosoftTenantOverride,
                                                            out ssoUser);
    
                // Stays Guid.Empty when the status is neither OK nor OkOffline.
                Guid newSession = Guid.Empty;
                if(status == StatusCode.OK || status == StatusCode.OkOffline)
                {
                    //Login was a success, the login Presenter cases user creation based on username and whether or not it's the anonymous login.
                    //Hence we will now receive the user to build our session. We can ignore the naming as this is a create, not read.
                    newSession = AppSession.CreateLibrarySession(ssoUser);
                    result.LibraryKey = ActiveBrand.BrandKey;
    
                    // Same as in Login, except that CreateSocket also gets 100 here.
                    AppSession.LoggedInSessions[newSession].StoreMessageSocket = AppSession.LoggedInSessions[newSession].CreateSocket("StoreNotificationSocket", 100);
                    result.StoreSocketId = AppSession.LoggedInSessions[newSession].StoreMessageSocket.SocketId;
    
                    // Unlike Login, there is no anonymous check here: the username is always
                    // ssoUser.Value.
                    result.Username = ssoUser.Value;
                    result.IsContentManipulationAllowed = App.GetIsContentManipulationAllowed(ssoUser);
                    result.IsLibraryDragAllowed = App.GetIsLibraryDragAndDropAllowed(ssoUser);
    
                    // Grab all permissions and store them in the session
                    this.Presenter.GetLocalUserPermissions(ssoUser.Id, AppSession.LoggedInSessions[newSession].DefaultPublisher, out IEnumerable<IPermission> permissions);
                    AppSession.LoggedInSessions[newSession].UpdatePermissions(permissions);
                    result.UserPermissions = permissions;
                }

                result.Result = App.ToLoginResult(status, data.IsAnonymous);
                result.Session = newSession;
                return request.Response(result); 
            }
            catch(Exception e)
            {
                // The client gets only this generic message; the real exception is logged on the
                // next line.
                Exception possibleException = new Exception("Could not handle SSO login!");
                Log.Error(e);
                return request.ErrorResponse(possibleException);
            }
        }
    }
}
