/*
 * Holds per-session state for a library user: the signed-in user and permissions, the active brand
 * config, and the sockets, downloads, migrations and searches in progress. The Can* methods form a
 * permission hierarchy that they check against UserPermissions. CanManageSystem grants everything,
 * and publisher management grants every publisher-scoped right for that publisher. The session
 * path is built at construction from the current ReaderApplication branding. Sockets made through
 * CreateSocket are tracked in Sockets by GUID string and leave it when they complete. The
 * permission checks need UserPermissions to be set first, through SetUser or UpdatePermissions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROZA.Common;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Presenters;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Search;
using Common.Communication;

namespace RALROZA.Controllers
{
    public class LibrarySession
    {
        public string LibraryPath { get; private set; }

        public IUser User { get; private set; }

        public IEnumerable<IPermission> UserPermissions { get; private set; }

        /// <summary>
        /// Concurrent map keyed by version id, the same key RemoveActiveDownload uses, pairing each
        /// download's state with the task running it.
        /// </summary>
        public ConcurrentDictionary<int, Tuple<IDownloadStateInfoLocal, Task>> ActiveDownloads;
        public Dictionary<int, Tuple<Socket, Task, CancellationTokenSource>> AccessSockets;
        public Dictionary<int, Socket> ProfessorSockets;
        public Dictionary<int, IActiveMigration> CurrentMigrations;
        public Dictionary<int, Tuple<Task, CancellationTokenSource>> ActiveMultiSearches;
        public Socket ActiveMultiSearchSocket;

        public Socket StoreMessageSocket;
        public Tuple<Socket, Task, CancellationTokenSource> UserUploadedTitleSocket;

        public LibraryConfigComm libraryConfig { get; set; }

        /// <summary>
        /// Keeps only PermissionComm instances and copies them into a new list. Any other
        /// IPermission implementation in userPerms is dropped and never counts toward a check.
        /// </summary>
        public void UpdatePermissions(IEnumerable<IPermission> userPerms)
        {
            UserPermissions = userPerms.ToList().OfType<PermissionComm>().ToList();
        }

        /// <summary>
        /// A grant matches when ManagePublishers is set and its PublisherRef is either Guid.Empty
        /// or equal to publisherRef. For example, a grant with Guid.Empty passes for every
        /// publisherRef, while a grant for publisher A fails for publisher B.
        /// </summary>
        public bool CanManagePublisher(Guid publisherRef)
        {
            if (CanManageSystem()) { return true; }
            return UserPermissions.Any(x => (x.ManagePublishers && x.PublisherRef == Guid.Empty) ||
                                            (x.ManagePublishers && x.PublisherRef == publisherRef));
        }

        /// <summary>
        /// Goes through CanManagePublisher, which already includes system rights, before looking
        /// for a ManageReporting grant under the same PublisherRef rule.
        /// </summary>
        public bool CanManageReporting(Guid publisherRef)
        {
            if (CanManagePublisher(publisherRef)) { return true; }

            return UserPermissions.Any(x => (x.ManageReporting && x.PublisherRef == Guid.Empty) ||
                                            (x.ManageReporting && x.PublisherRef == publisherRef));
        }

        /// <summary>
        /// ManageSystem is not scoped by publisher: any single grant carrying it passes every Can*
        /// check that starts from this method.
        /// </summary>
        public bool CanManageSystem() => UserPermissions.Any(x => x.ManageSystem);

        public bool CanManageAccounts()
        {
            if (CanManageSystem()) { return true; }
            return UserPermissions.Any(x => x.ManageAccounts);
        }

        /// <summary>
        /// Chain: offline packages ← accounts ← system. A ManageAccounts grant alone therefore also
        /// allows offline package management.
        /// </summary>
        public bool CanManageOfflinePackages()
        {
            if (CanManageAccounts()) { return true; }
            return UserPermissions.Any(x => x.ManageOfflinePackages);
        }

        /// <summary>
        /// Products, titles, content review and subscriptions all follow one pattern. System or
        /// publisher rights pass first, then the specific flag is matched with the
        /// Guid.Empty-or-equal PublisherRef rule.
        /// </summary>
        public bool CanManageProducts(Guid publisherRef)
        {
            if (CanManageSystem() || CanManagePublisher(publisherRef)) { return true; }

            return UserPermissions.Any(x => (x.ManageProducts && x.PublisherRef == Guid.Empty) ||
                                            (x.ManageProducts && x.PublisherRef == publisherRef));
        }

        public bool CanManageTitles(Guid publisherRef)
        {
            if (CanManageSystem() || CanManagePublisher(publisherRef)) { return true; }

            return UserPermissions.Any(x => (x.ManageTitles && x.PublisherRef == Guid.Empty) ||
                                            (x.ManageTitles && x.PublisherRef == publisherRef));
        }

        public bool CanManageContentReview(Guid publisherRef)
        {
            if (CanManageSystem() || CanManagePublisher(publisherRef)) { return true; }

            return UserPermissions.Any(x => (x.ManageContentReview && x.PublisherRef == Guid.Empty) ||
                                            (x.ManageContentReview && x.PublisherRef == publisherRef));
        }

        public bool CanManageSubscriptions(Guid publisherRef)
        {
            if (CanManageSystem() || CanManagePublisher(publisherRef)) { return true; }

            return UserPermissions.Any(x => (x.ManageSubscription && x.PublisherRef == Guid.Empty) ||
                                            (x.ManageSubscription && x.PublisherRef == publisherRef));
        }

        /// <summary>
        /// Only the system and publisher checks use publisherRef. The form flags below match any
        /// grant whatever its PublisherRef. Type -1 passes if any of the three flags is present,
        /// and values other than -1, 0, 1 and 2 return false.
        /// </summary>
        public bool CanManageUserForms(short formType, Guid publisherRef)
        {
            if (CanManageSystem() || CanManagePublisher(publisherRef)) { return true; }

            if (formType == -1) //special case for when we don't determine type
            {
                return UserPermissions.Any(x => x.ManageTips || x.ManageBulletins || x.ManageFeedback);
            }

            switch (formType)
            {
                case 0: //Ad (Tip)
                    return UserPermissions.Any(x => x.ManageTips);
                case 1: //Bulletin
                    return UserPermissions.Any(x => x.ManageBulletins);
                case 2: //Feedback
                    return UserPermissions.Any(x => x.ManageFeedback);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Subscription rights first, then a ManageSubscription grant whose SubscriptionId equals
        /// subscriptionId, checked without regard to its PublisherRef.
        /// </summary>
        public bool CanCurateSubscription(Guid publisherRef, long subscriptionId)
        {
            if (CanManageSubscriptions(publisherRef)) { return true; }
            return UserPermissions.Any(x => x.ManageSubscription && x.SubscriptionId == subscriptionId);
        }

        #region "Socket API"

        /// <summary>
        /// Registry of sockets created through CreateSocket, keyed by the socket GUID string.
        /// </summary>
        public ConcurrentDictionary<string, Socket> Sockets { get; set; } = new ConcurrentDictionary<string, Socket>();

        public Dictionary<string, ConcurrentQueue<ISocketResponse>> PendingSocketResponses = new Dictionary<string, ConcurrentQueue<ISocketResponse>>();

        #endregion

        #region "Construction Destruction"

        public LibrarySession()
        {
            ActiveDownloads = new ConcurrentDictionary<int, Tuple<IDownloadStateInfoLocal, Task>>();
            CurrentMigrations = new Dictionary<int, IActiveMigration>();
            AccessSockets = new Dictionary<int, Tuple<Socket, Task, CancellationTokenSource>>();
            ProfessorSockets = new Dictionary<int, Socket>();
            ActiveMultiSearches = new Dictionary<int, Tuple<Task, CancellationTokenSource>>();
            // Reads ReaderApplication.Current, so the application must be initialised before a
            // session is constructed.
            LibraryPath = Path.Combine(ReaderApplication.Current.AppBranding.RootPath, ReaderApplication.Current.AppBranding.StorageFolder);
        }

        public void SetConfig(LibraryConfigComm activeBrand)
        {
            libraryConfig = activeBrand;
        }

        /// <summary>
        /// A version id that is not present leaves the map unchanged.
        /// </summary>
        public void RemoveActiveDownload(int versionId)
        {
            if (ActiveDownloads.TryGetValue(versionId, out var t))
            {
                ActiveDownloads.TryRemove(versionId, out _);
            }
        }

        /// <summary>
        /// Falls back to Guid.Empty while no config has been given through SetConfig.
        /// </summary>
        public Guid DefaultPublisher => libraryConfig?.GetPublisherRef() ?? Guid.Empty;

        /// <summary>
        /// Creates a socket that is safe to use and will call the Dispose function when the Socket's
        /// Complete function is called.
        /// </summary>
        /// <param name="name">The name of the socket to be created.</param>
        /// <param name="maxPending"></param>
        /// <returns></returns>
        public Socket CreateSocket(string name, int maxPending = 100)
        {
            return CreateSocket(Guid.NewGuid(), name, maxPending);
        }

        /// <summary>
        /// Creates a socket that is safe to use and will call the Dispose function when the Socket's
        /// Complete function is called.
        /// </summary>
        /// <param name="socketGuid">The guid of the socket to be created.</param>
        /// <param name="name">The name of the socket to be created.</param>
        /// <param name="maxPending"></param>
        /// <returns></returns>
        public Socket CreateSocket(Guid socketGuid, string name, int maxPending = 100)
        {
            var sid = socketGuid.ToString();
            var newSocket = new Socket(sid, name, ReaderApplication.Current.PlatformFactory.CreateSocketConnector(), maxPending);
            // If socketGuid is already registered, TryAdd keeps the earlier socket in the map, but
            // the new socket is still returned and its completion handler will remove that entry
            // under the same key.
            Sockets.TryAdd(sid, newSocket);
            // The completion handler only removes the entry from Sockets. The caller still holds
            // the returned socket.
            newSocket.Completed += (s, e) =>
            {
                if (Sockets.ContainsKey(sid))
                {
                    Sockets.TryRemove(sid, out var socket);
                }
            };

            return newSocket;
        }

        /// <summary>
        /// Returns a new instance of a socket but doesn't add it to the collection of sockets or watch for its
        /// completion for things like automatic disposal.  This is useful when you need to have more control over
        /// the socket yourself--like it being wrapped in a using block.
        /// </summary>
        /// <param name="socketGuid"></param>
        /// <param name="name"></param>
        /// <param name="maxPending"></param>
        /// <returns></returns>
        public static Socket CreateSocketInstance(Guid socketGuid, string name, int maxPending = 100)
        {
            // Uses the same construction as CreateSocket, but the socket is never added to Sockets
            // and no completion handler is attached.
            return new Socket(socketGuid.ToString(), name, ReaderApplication.Current.PlatformFactory.CreateSocketConnector(), maxPending);
        }

        /// <summary>
        /// Stores perms as given, without the PermissionComm filtering that UpdatePermissions
        /// applies. With the default null, UserPermissions stays null and the Can* checks cannot
        /// run until UpdatePermissions supplies a list.
        /// </summary>
        public void SetUser(IUser actor, IEnumerable<IPermission> perms = null)
        {
            User = actor;

            UserPermissions = perms;
        }
        #endregion
    }
}
