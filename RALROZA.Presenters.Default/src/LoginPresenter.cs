/*
 * Runs user login, logout and offline-package setup by combining a server client (ISyncManager)
 * with a local store (IConfiguration). Login and LoginSso follow the same path. They try the
 * server unless told to stay local. A missing or offline-type response falls back to a local
 * login. A rejected login invalidates the stored user. A successful one loads the local user, sets
 * the sync session, stores the session and saves permissions. LoginAnonymous and
 * LoginRememberedUser prepare their arguments and then hand off to Login or LoginSso.
 * InstallOfflinePackage fills the store and the file system from a package that is already
 * unzipped. Most other members pass straight through to the configuration store.
 */
using Common.Communication;
using Model.Community;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static RALROZA.Interfaces.Service;

namespace RALROZA.Presenters.Default
{
    public class LoginPresenter
    {
        /// <summary>
        /// A response carrying any of these statuses is handled the same as no response: Login and
        /// LoginSso try a local login instead of treating the server's answer as authoritative.
        /// </summary>
        private static readonly StatusCode[] OfflineStatus =
        [
            StatusCode.Offline,
            StatusCode.CredentialsValid,
            StatusCode.LibCheckFailedOption,
            StatusCode.OkServerUnreachableNoDevice
        ];

        private readonly IConfiguration configuration;
        private readonly ISyncManager syncManager;

        public LoginPresenter(IConfiguration configuration, ISyncManager sync)
        {
            this.configuration = configuration;
            syncManager = sync;
        }

        /// <summary>
        /// sessionRef is Guid.Empty when no stored session is being reused. With rememberMe set and
        /// an empty sessionRef, a successful server login also stores a new session on the server.
        /// The returned status comes from RunLogin, PutSession or the offline branch, whichever ran
        /// last.
        /// </summary>
        public StatusCode Login(Guid sessionRef, string userName, string password, int width, int height,
            string deviceDescription, bool rememberMe, bool localOnly, bool isAnonymous, string libKey,
            AuthProviderType provider, AuthMethodType authMethod, Guid currentDevice, string token, string platform,
            string appVersion, out IUser finalUser)
        {
            finalUser = null;

            // If localOnly is true, RunLogin never runs, so loginResponse stays null and the
            // method goes straight to the local-login branch.
            var status = StatusCode.ReceivedNothing;

            IProviderLoginResponse loginResponse = null;

            if (!localOnly)
                //attempt to sync with server
                loginResponse = syncManager.RunLogin(sessionRef, userName, password, currentDevice.ToString(), width,
                    height, deviceDescription, out status, provider, token, platform, appVersion);

            // In the rejected branch below, status keeps the value RunLogin reported and finalUser
            // stays null.
            if (loginResponse == null || OfflineStatus.Contains(loginResponse.Status))
            {
                //server not reached
                Log.Info("Remote login failed, attempting local login");
                finalUser = LoginLocal(userName, password, libKey, currentDevice, authMethod);
                if (finalUser != null)
                {
                    // OkOffline marks a successful local login. The sync session is restored from
                    // the stored SessionUID, and Guid.Parse throws if that text is not a valid
                    // GUID.
                    status = StatusCode.OkOffline;
                    syncManager.Session = Guid.Parse(finalUser.SessionUID);
                }
                else
                {
                    // The same code is returned whether the server was unreachable or localOnly
                    // was requested, as long as no local user matched.
                    status = StatusCode.OkServerUnreachableNoDevice;
                }
            }
            else if (loginResponse.Status != StatusCode.Ok)
            {
                //server could not authenticate
                var user = configuration.GetLocalUserByUsernameAndLibrary(userName, libKey, currentDevice);
                if (user != null)
                {
                    // The local copy is invalidated on any server rejection, but it is only
                    // removed from the device's remembered list when rememberMe is set.
                    configuration.InvalidateUser(user.Id);
                    if (rememberMe)
                    {
                        configuration.ForgetUser(user.Id, currentDevice);
                    }
                }
            }
            else
            {
                //server authenticated
                var doForget = authMethod.HasFlag(AuthMethodType.NoPasswordStorage) && rememberMe;

                // doForget is true only when the auth method has the NoPasswordStorage flag and
                // rememberMe is set. The last argument is true only for a remembered login that
                // reuses an existing session.
                finalUser = configuration.GetUser(userName, loginResponse.UserRef, loginResponse.SessionRef, password,
                    rememberMe, isAnonymous, doForget, libKey, currentDevice, false, rememberMe && sessionRef != Guid.Empty);

                // Later sync calls, including the PutSession below, run under the session the
                // server just issued.
                syncManager.Session = loginResponse.SessionRef;

                if (rememberMe && sessionRef == Guid.Empty)
                {
                    // PutSession overwrites status. When it is skipped, status stays at the value
                    // RunLogin reported.
                    syncManager.PutSession(loginResponse.SessionRef, finalUser.ASaltedPassword, out status);
                }

                // save current user permissions to local database
                configuration.InsertOrUpdateUserPermissions(finalUser.Id, loginResponse.UserPermissions);

                //done with login stage
                if (status != StatusCode.Ok)
                {
                    // A failed PutSession returns early, so the login log line below is not
                    // written for this case.
                    return status;
                }
            }

            // The placeholders are numbered out of order: {0} is userName and {1} is status.
            Log.InfoFormat("Login was: {1} for user: '{0}' on device: {2} with brand {3}", userName, status,
                currentDevice, libKey);

            return status;
        }

        /// <summary>
        /// The steps run in this order: publishers are stored, version files are extracted, key
        /// records are inserted, and community submissions are saved. status is set to Ok whenever
        /// the method reaches its end without throwing.
        /// </summary>
        public void InstallOfflinePackage(OfflinePackage offlinePackage, string unencryptedZipPath, IUser user, BookPool pool, bool enforceTitleDeletion, out StatusCode status)
        {
            // Both are lazy queries over the package lists. books is evaluated again for each
            // community item below.
            var keyEntries = offlinePackage.KeyEntries.Select(entry => entry);
            var books = offlinePackage.BookManifest.Select(book => book);

            var manifest = offlinePackage.Manifest;

            var now = DateTime.Now;

            // The single timestamp taken above is passed here, so every publisher is stored with
            // the same time.
            configuration.StoreAndConfigure(manifest.AvailablePublishers, now, user, enforceTitleDeletion, null);

            using (var package = ZipFile.OpenRead(unencryptedZipPath))
            {
                // Files go into sibling folders of the zip, one per title, each named after the
                // title's TitleRef.
                var extractPath = Path.GetDirectoryName(unencryptedZipPath);

                // ToList takes a snapshot, so the loop does not enumerate the live VersionInfo
                // collection while SetLocalDownloaded runs.
                foreach (var vi in configuration.VersionInfo.ToList())
                {
                    var titleFolder = Path.Combine(extractPath, vi.Value.TitleRef.ToString());
                    if (!Directory.Exists(titleFolder))
                        Directory.CreateDirectory(titleFolder);

                    // An entry belongs to this version when its name starts with the VersionRef
                    // text, compared case-insensitively. Existing files are overwritten.
                    configuration.SetLocalDownloaded(vi.Value.Id);
                    package.Entries.ToList().Where(entry => entry.Name.ToLowerInvariant().StartsWith(vi.Value.VersionRef.ToString().ToLowerInvariant())).ToList().ForEach(entry =>
                    {
                        try
                        {
                            entry.ExtractToFile(Path.Combine(titleFolder, entry.Name), true);
                        }
                        catch (IOException)
                        {
                            // The replacement exception carries only this message and does not
                            // keep the original as its inner exception.
                            throw new IOException("Please close the book before attempting to extract files.");
                        }
                    });
                }
            }

            // Each key entry is matched to a local version id through its VersionRef, and the id
            // and phrase are stored as one record.
            keyEntries.ToList().ForEach(entry =>
            {
                var phrase = entry.Phrase;
                var versionRef = entry.VersionRef;
                var versionKey = configuration.VersionInfo.FirstOrDefault(x => x.Value.VersionRef == versionRef).Value
                    .Id;

                var keyRecord = new A
                {
                    a = versionKey,
                    b = phrase
                };
                configuration.InsertA(keyRecord);
            });

            // Submissions
            offlinePackage.CommunityItems.ForEach(async item =>
            {
                var pairs = new List<ISubmissionDefinitionPair>();
                foreach (var sub in item.Submissions.Submissions)
                {
                    // First throws if no definition has a TableId equal to the submission's
                    // UserFormDefinitionId.
                    var def = item.Submissions.Definitions.Where(def => def.TableId == sub.UserFormDefinitionId).First()
                        .TableGuid;
                    pairs.Add(new SubmissionDefinitionPair
                    {
                        UserFormSubmissionRef = sub.TableGuid,
                        UserFormsDefinitionRef = def
                    });

                    var attachmentPairs = new List<SubmissionAttachmentPair>();
                    foreach (var at in item.AttachmentResponses.Where(ar =>
                                 ar.UserFormSubmissionId == sub.TableId))
                    {
                        attachmentPairs.Add(new SubmissionAttachmentPair
                        {
                            AttachmentRef = at.TableGuid,
                            UserFormSubmissionRef = sub.TableGuid
                        });
                    }
                }

                // Version refs come from the package's book manifest entries whose TitleRef equals
                // the item's title.
                var bookIds = (
                    from b in books
                    where b.TitleRef == item.TitleRef
                    select b.VersionRef
                );
                // ids of versions that contain the submission's title
                foreach (var id in bookIds)
                {
                    // find the loaded book and save
                    var book = pool.GetBook(id, configuration);
                    await book.Community.SaveSubmissions(item.Submissions.Submissions,
                        item.Submissions.Definitions, pairs,
                        new DownloadState(), null);
                    // Attachments are saved against the TableGuid of the item's first submission.
                    // First throws if the item has no submissions.
                    book.Community.SaveAttachments(item.AttachmentResponses,
                        item.Submissions.Submissions.Select(s => s.TableGuid).First());
                    book.DisposeBook();
                    book.DisposeBook();
                }
            });

            // This status does not reflect the submission saving started above.
            status = StatusCode.Ok;
        }

        /// <summary>
        /// If SSO, user has already validated 
        /// </summary>
        public StatusCode LoginSso(Guid sessionRef, string userName, int width, int height,
                string deviceDescription, bool rememberMe, bool localOnly, string libKey,
                Guid currentDevice, string authToken, Guid publisherRef, string tenantIdOverride, out IUser finalUser)
        {
            finalUser = null;

            var status = StatusCode.ReceivedNothing;

            ISsoLoginResponse loginResponse = null;

            if (!localOnly)
                //attempt to sync with server
                loginResponse = syncManager.RunSsoLogin(sessionRef, userName, currentDevice.ToString(), width, height, deviceDescription, out status, authToken, publisherRef, tenantIdOverride);

            if (loginResponse == null || OfflineStatus.Contains(loginResponse.Status))
            {
                //server not reached
                Log.Info("Remote login failed, attempting local login");
                // The offline fallback uses an empty password with KeepUpToDate, because no
                // password is available in SSO.
                finalUser = LoginLocal(userName, "", libKey, currentDevice, AuthMethodType.KeepUpToDate);
                if (finalUser != null)
                {
                    status = StatusCode.OkOffline;
                    syncManager.Session = Guid.Parse(finalUser.SessionUID);
                }
                else
                {
                    status = StatusCode.OkServerUnreachableNoDevice;
                }
            }
            else if (loginResponse.Status != StatusCode.Ok)
            {
                //server could not authenticate
                var user = configuration.GetLocalUserByUsernameAndLibrary(userName, libKey, currentDevice);
                if (user != null)
                {
                    configuration.InvalidateUser(user.Id);
                    if (rememberMe)
                    {
                        configuration.ForgetUser(user.Id, currentDevice);
                    }
                }
            }
            else
            {
                //server authenticated
                const bool doForget = false;

                // The call passes an empty password, isAnonymous false and doForget false. The two
                // trailing flags are the reverse of Login's defaults for a new session.
                finalUser = configuration.GetUser(userName, loginResponse.UserRef, loginResponse.SessionRef, "",
                    rememberMe, false, doForget, libKey, currentDevice, true, false);

                syncManager.Session = loginResponse.SessionRef;

                // Unlike Login, this PutSession call is unconditional, and its status decides
                // whether the method returns early.
                syncManager.PutSession(loginResponse.SessionRef, finalUser.ASaltedPassword, out status);

                // save current user permissions to local database
                configuration.InsertOrUpdateUserPermissions(finalUser.Id, loginResponse.UserPermissions);

                //done with login stage
                if (status != StatusCode.Ok)
                {
                    return status;
                }
            }

            Log.InfoFormat("Login was: {1} for user: '{0}' on device: {2} with brand {3}", userName, status,
                currentDevice, libKey);

            return status;
        }

        /// <summary>
        /// Login and LoginSso treat a null result as a failed local login.
        /// </summary>
        public IUser LoginLocal(string userName, string password, string libKey, Guid currentDevice,
            AuthMethodType authMethod)
        {
            return configuration.GetUserOffline(userName, password, libKey, currentDevice, authMethod);
        }

        /// <summary>
        /// The server address lives on the sync manager, so setting this property redirects all
        /// later server calls.
        /// </summary>
        public string UrlString
        {
            get => syncManager.ServerConnectionString;
            set => syncManager.ServerConnectionString = value;
        }

        public void ForgetUser(int id, Guid currentDevice)
        {
            configuration.ForgetUser(id, currentDevice);
        }

        /// <summary>
        /// Add a new opened version to the database.
        /// </summary>
        public IUser AddOpenedVersion(int versionId)
        {
            return configuration.AddOpenedVersion(versionId);
        }

        public IEnumerable<int> GetValidOpenedVersions()
        {
            return configuration.GetValidOpenedVersions();
        }

        public IUser RemoveOpenedVersion(int versionId)
        {
            return configuration.RemoveOpenedVersion(versionId);
        }

        public IUser ClearOpenedVersions()
        {
            return configuration.ClearOpenedVersions();
        }

        public IEnumerable<IUser> GetRememberedUsers(Guid currentDevice)
        {
            return configuration.GetRememberedUsers(currentDevice);
        }

        /// <summary>
        /// status starts as OkServerUnreachableNoDevice. When local is true, no pre-user is
        /// requested and the method returns that status with a null user, so anonymous login always
        /// needs the server.
        /// </summary>
        public StatusCode LoginAnonymous(int width, int height, string deviceDescription,
            bool local, string libKey, Guid defaultPublisher, Guid currentDevice, AuthMethodType method,
            AuthProviderType provider, string token, string platform, string appVersion, out IUser finalUser)
        {
            var status = StatusCode.OkServerUnreachableNoDevice;

            IRequestPreUserResponse userResponse = null;

            if (!local)
            {
                userResponse = syncManager.RequestPreUser(defaultPublisher, out status);
            }

            if (status != StatusCode.Ok || userResponse == null)
            {
                //if the pre-user request failed that means we can't login
                finalUser = null;
                return status;
            }


            // The pre-user's credentials are used with an empty session, rememberMe true and
            // isAnonymous true. On success, Login therefore stores a new session.
            return Login(Guid.Empty, userResponse.UserName, userResponse.Password, width, height, deviceDescription,
                true, local, true, libKey, provider, method, currentDevice, token, platform, appVersion, out finalUser);
        }

        /// <summary>
        /// Try to obtain user permissions from the server. If they can't be found, get them from regular storage
        /// </summary>
        public void GetUserPermissions(int userId, Guid publisherRef, out IEnumerable<IPermission> userPermissions)
        {
            // The local permissions act as the fallback. They are replaced only when the server
            // response and its permission list are both non-null. Whichever set wins is written
            // back to local storage.
            userPermissions = configuration.GetUserPermissions(userId, publisherRef);

            var getUserPermissionsResponse = syncManager.GetUserPermissions(userId, out var statusCode);
            if (getUserPermissionsResponse?.UserPermissions != null)
                userPermissions = getUserPermissionsResponse.UserPermissions;

            configuration.InsertOrUpdateUserPermissions(userId, userPermissions);
        }

        /// <summary>
        /// Get user permissions stored locally
        /// </summary>
        public void GetLocalUserPermissions(int userId, Guid publisherRef, out IEnumerable<IPermission> userPermissions)
        {
            userPermissions = configuration.GetUserPermissions(userId, publisherRef);
        }

        /// <summary>
        /// Log in as a remembered user
        /// </summary>
        public StatusCode LoginRememberedUser(IUser remembered, int width, int height, string deviceDescription, bool localOnly, AuthMethodType method,
            AuthProviderType provider, Guid currentDevice, string token, Guid publisherRef, string tenantIdOverride, string platform, string appVersion)
        {
            StatusCode status = StatusCode.ReceivedNothing;

            // A null remembered user returns RememberedNoEmail without any server or store access.
            if (remembered == null)
            {
                status = StatusCode.RememberedNoEmail;
                return status;
            }

            if (!remembered.LogsInWithSso)
            {
                // KeepUpToDate reuses the stored session and stored salted password.
                // NoPasswordStorage passes an empty session and the transformed password, so Login
                // stores a fresh session. Any other method leaves status at ReceivedNothing. The
                // out argument replaces the local remembered variable with the logged-in user.
                if (method == AuthMethodType.KeepUpToDate)
                    status = Login(Guid.Parse(remembered.SessionUID), remembered.Value, remembered.ASaltedPassword, width, height, deviceDescription, true, localOnly, remembered.IsAnonymous, remembered.LibraryKey, provider, method, currentDevice, token, platform, appVersion, out remembered);
                else if (method == AuthMethodType.NoPasswordStorage)
                    status = Login(default, remembered.Value, configuration.DisableAutomaticUpdates(remembered.ASaltedPassword), width, height, deviceDescription, true, localOnly, remembered.IsAnonymous, remembered.LibraryKey, provider, method, currentDevice, token, platform, appVersion, out remembered);
            }
            else
            {
                // An SSO user with no stored session cannot log in again without a token. The user
                // is forgotten and invalidated, and InvalidModelObject is returned.
                if (Guid.Parse(remembered.SessionUID) == Guid.Empty)
                {
                    configuration.ForgetUser(remembered.Id, currentDevice);
                    configuration.InvalidateUser(remembered.Id);
                    status = StatusCode.InvalidModelObject;
                    return status;
                }
                // The stored session is passed with an empty auth token, so the server login
                // depends on that session.
                status = LoginSso(Guid.Parse(remembered.SessionUID), remembered.Value, width, height, deviceDescription, true, localOnly, remembered.LibraryKey, currentDevice, "", publisherRef, tenantIdOverride, out remembered);
            }

            return status;
        }

        /// <summary>
        /// The sync session is cleared first, then the user is removed from this device's
        /// remembered list. The user is also invalidated only when invalidate is set.
        /// </summary>
        public void Logout(IUser user, bool invalidate, Guid currentDevice)
        {
            Log.Info("Login - User Logout");

            syncManager.Session = Guid.Empty;

            configuration.ForgetUser(user.Id, currentDevice);

            if (invalidate)
            {
                configuration.InvalidateUser(user.Id);
            }
        }

        public IUser GetLocalUser(int userId, Guid currentDevice)
        {
            return configuration.GetLocalUser(userId, currentDevice);
        }
    }
}
