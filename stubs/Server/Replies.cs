// Stand-in for the publisher's server: answers each decoded request with the project's own reply builders
// (CommunicationFactory.New...Response), from the data in the Store and what the client sent.
// Licence keys (offline packages, a login carrying a licence reference) are always refused; products,
// purchases and receipts answer unpaid.
using Common.Announcement;
using Common.Communication;
using Common.Utility;
using Communication.DTO;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Model;
using RALROZA.Model.Professor;
using RALROZA.Utility;
using CF = RALROZA.Communication.CommunicationFactory;

namespace PublisherServer
{
    public class Replies
    {
        readonly Store store;

        public Replies(Store store)
        {
            this.store = store;
        }

        /// <summary>How long each chunk of book rows takes to send, as on a slow line (none by default).</summary>
        public TimeSpan ChunkPace { get; set; }

        /// <summary>The web store stand-in's root (this server's /store/), given to the app as the brand's store URL.</summary>
        public string StoreUrl { get; set; } = "";

        /// <summary>
        /// The web store's api/apiPurchase: {transactionRef, paymentMethod, productIdentifier, market, brandKey} in,
        /// {result, message} out. It takes no payments: an open intent is declined (unpaid), anything else is an error.
        /// </summary>
        public string StorePurchase(string body)
        {
            lock (store.Sync)
            {
                var json = System.Text.Json.Nodes.JsonNode.Parse(body);
                var open = Guid.TryParse((string)json?["transactionRef"], out var transactionRef)
                    && store.PurchaseIntents.Any(x => x.Ref == transactionRef && !x.Cancelled);
                var reply = new System.Text.Json.Nodes.JsonObject
                {
                    ["result"] = (int)(open ? RALROZA.Utility.Enums.PurchaseResult.Declined : RALROZA.Utility.Enums.PurchaseResult.Error),
                    ["message"] = open ? "Payment not received: the intent stays unpaid." : "No open purchase intent " + transactionRef + "."
                };
                return reply.ToJsonString();
            }
        }

        static DateTime Utc(DateTime d) => d == DateTime.MinValue ? d : DateTime.SpecifyKind(d, DateTimeKind.Utc);

        /// <summary>Writes the reply to one request into <paramref name="o"/>.</summary>
        public void Answer(ITerminalRequest request, WireCommunicationType type, Stream o)
        {
            lock (store.Sync)
            {
                Dispatch(request, type, o);
                if (!ReadOnly.Contains(request.GetType()))
                    store.Save();
            }
        }

        /// <summary>Requests that change no data: nothing to write back after them.</summary>
        static readonly HashSet<Type> ReadOnly = new()
        {
            typeof(RequDevId), typeof(RequBk), typeof(RequFile), typeof(RequCh), typeof(RequRows), typeof(RequPan), typeof(RequSplash), typeof(RequUpdate),
            typeof(RequAccess), typeof(RequAccessCheck), typeof(RequSubscribed), typeof(RequestPublisherTitles), typeof(RequestNextNPublisherTitles),
            typeof(RequUc), typeof(RequestMigratableUC), typeof(GetUserPermissionRequest), typeof(GetLibraryConfig), typeof(PutUserFormsDownload),
            typeof(PutUserFormAttachmentDownload), typeof(GetGlobalNotesForVersion), typeof(GetAnnouncements), typeof(GetAnnouncementScores),
            typeof(GetAnnouncementAttachments), typeof(GetProcessingUserTitles), typeof(GetChatTitlesRequest), typeof(GetChatModelsRequest),
            typeof(GetChatTitleStateRequest), typeof(RequProducts), typeof(RequTest)
        };

        UserSessionStatusValues Info(UserRec user) => user != null ? UserSessionStatusValues.VALID : UserSessionStatusValues.Unverified;

        void Dispatch(ITerminalRequest request, WireCommunicationType type, Stream o)
        {
            const int P = 5;
            var now = DateTime.UtcNow;
            switch (request)
            {
                #region Sessions and users
                case RequDevId r:
                    CF.NewRequestDeviceIdResponse(StatusCode.OK, r.ProtocolId, Guid.NewGuid(), o);
                    return;

                case ProvLoginReq r:
                {
                    // A login carrying a security token (a link's) is refused unless the sign-in stand-in issued that token to its user.
                    var (status, session, user) = !string.IsNullOrEmpty(r.Token) && SignIn.Verify(store, r.Token, null) != store.UserByName(r.UserName)
                        ? (StatusCode.InvalidCredentials, null, null)
                        : Login(r.UserName, r.Password, r.SessionRef, r.LicenseRef, r.DeviceId, r.Description, r.AppConfigId);
                    CF.NewProviderLoginResponse(status, r.ProtocolId, session?.Ref ?? Guid.Empty, status == StatusCode.OK ? user.Ref : Guid.Empty, 0, Info(status == StatusCode.OK ? user : null), o, Permissions(user));
                    return;
                }
                case LoginReq r:
                {
                    var (status, session, user) = Login(r.UserName, r.Password, r.SessionRef, r.LicenseRef, r.DeviceId, r.Description, r.AppConfigId);
                    CF.NewLoginResponse(status, r.ProtocolId, session?.Ref ?? Guid.Empty, status == StatusCode.OK ? user.Ref : Guid.Empty, 0, Info(status == StatusCode.OK ? user : null), o);
                    return;
                }
                case ISsoLoginRequestLogin r:
                {
                    var user = SignIn.Verify(store, r.AuthToken, r.UserName);
                    // A remembered sign-in sends no token, only the session it kept (PutHash) for the same account.
                    var remembered = user == null && string.IsNullOrEmpty(r.AuthToken) ? store.Session(r.SessionRef) : null;
                    if (remembered != null && !string.IsNullOrEmpty(remembered.RememberHash))
                        user = store.Users.FirstOrDefault(u => u.Id == remembered.UserId && string.Equals(u.SsoName, r.UserName, StringComparison.OrdinalIgnoreCase));
                    if (user == null)
                    {
                        CF.NewSsoLoginResponse(StatusCode.InvalidCredentials, r.ProtocolId, Guid.Empty, Guid.Empty, 0, UserSessionStatusValues.Unverified, o, new List<IPermission>());
                        return;
                    }
                    if (remembered != null)
                    {
                        remembered.LastSeen = DateTime.UtcNow;
                        remembered.DeviceId = r.DeviceId;
                    }
                    var session = remembered ?? NewSession(user, r.DeviceId, r.Description, r.AppConfigId);
                    CF.NewSsoLoginResponse(StatusCode.OK, r.ProtocolId, session.Ref, user.Ref, 0, UserSessionStatusValues.VALID, o, Permissions(user));
                    return;
                }
                case ImpersonateAccountReq r:
                {
                    // Only a user allowed to manage accounts may act as another; the sample users may not.
                    var user = store.UserOfSession(r.SessionRef);
                    var target = store.Users.FirstOrDefault(u => u.Id == r.UserId);
                    var allowed = user != null && target != null && Permissions(user).Any(p => p.ManageAccounts);
                    var session = allowed ? NewSession(target, r.DeviceId.ToString(), "impersonated by " + user.UserName, null) : null;
                    CF.NewIImpersonateAccountResponse(allowed ? StatusCode.OK : StatusCode.NoAccess, r.ProtocolId, session?.Ref ?? Guid.Empty, allowed ? target.Ref : Guid.Empty, 0, Info(user), o, allowed ? target.UserName : null, null);
                    return;
                }
                case RequPreUser r:
                {
                    var publisher = store.Publisher(r.PublisherRef);
                    if (publisher == null || !publisher.AnonymousEnabled)
                    {
                        CF.NewRequestPreUserResponse(StatusCode.NoAccess, r.ProtocolId, Guid.Empty, Guid.Empty, null, null, UserSessionStatusValues.Unverified, o);
                        return;
                    }
                    var password = Store.NewPhrase();
                    var user = new UserRec
                    {
                        Id = Store.NextId(store.Users, u => u.Id), Ref = Guid.NewGuid(), Anonymous = true, PublisherId = publisher.Id,
                        UserName = "anonymous-" + Guid.NewGuid().ToString("N").Substring(0, 8), PasswordHash = PasswordHash.CreateHash(password)
                    };
                    store.Users.Add(user);
                    CF.NewRequestPreUserResponse(StatusCode.OK, r.ProtocolId, Guid.Empty, user.Ref, user.UserName, password, UserSessionStatusValues.Unverified, o);
                    return;
                }
                case PutHash r:
                {
                    var session = store.Session(r.SessionRef);
                    if (session != null)
                        session.RememberHash = r.Hash;
                    CF.NewPutHashResponse(session != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, session != null ? UserSessionStatusValues.VALID : UserSessionStatusValues.Unverified, o);
                    return;
                }
                case GetUserPermissionRequest r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    CF.NewGetUserPermissionsResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, Permissions(user), Info(user), o, 0);
                    return;
                }
                case GetLibraryConfig r:
                {
                    var publisher = store.Publishers.FirstOrDefault(p => string.Equals(p.BrandKey, r.BrandKey, StringComparison.OrdinalIgnoreCase));
                    var user = store.UserOfSession(r.SessionRef);
                    if (publisher == null)
                    {
                        CF.NewGetLibraryConfigResponse(StatusCode.NoAccess, null, new List<LibraryInternationalizationComm>(), new List<AboutInfoComm>(), Info(user), o);
                        return;
                    }
                    var config = LibraryConfig(publisher);
                    var i18n = new List<LibraryInternationalizationComm>
                    {
                        new LibraryInternationalizationComm { TableId = publisher.Id, LibraryConfigId = config.TableId, Language = 0, Name = publisher.Name, LibraryNoTitlesMessage = "No titles yet: ask " + publisher.Name + " for a subscription." }
                    };
                    CF.NewGetLibraryConfigResponse(StatusCode.OK, config, i18n, new List<AboutInfoComm>(), Info(user), o);
                    return;
                }
                #endregion

                #region Reports from the app
                case PutOp r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    if (user != null)
                        store.Operations.Add(new OperationRec { UserId = user.Id, Op = r.CompletedOp, Args = r.JsonArgs, At = now });
                    CF.NewPutOperationResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, Info(user), o);
                    return;
                }
                case PutActivity r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    if (user != null)
                        foreach (var title in r.TransportRows ?? new List<TitleActivity>())
                            foreach (var use in title._Activity ?? new List<TitleUse>())
                                store.Activity.Add(new ActivityRec { UserId = user.Id, TitleRef = title.TitleRef, Start = use.StartTime, Minutes = use.DurationMinutes, Ip = use.IPAddr });
                    CF.NewPutActivityResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, Info(user), o);
                    return;
                }
                case PutLog r:
                {
                    // A crash report may come without a session: it is kept all the same.
                    var user = store.UserOfSession(r.SessionRef);
                    var name = $"{now:yyyyMMdd-HHmmss-fff}-{(user?.UserName ?? "unknown")}{(r.IsFatalCrash ? "-crash" : "")}.log";
                    File.WriteAllText(store.PathOf(Path.Combine("logs", name)), r.LogBody ?? "");
                    CF.NewPutLogResponse(StatusCode.OK, r.ProtocolId, r.SessionRef, Info(user), o);
                    return;
                }
                case RequTest r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    CF.NewRequestTestResponse(StatusCode.OK, r.ProtocolId, r.SessionRef, System.Text.Encoding.UTF8.GetBytes(now.ToString("o")), Info(user), o);
                    return;
                }
                #endregion

                #region Library: titles, access, book files
                case RequSubscribed r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    if (user == null)
                    {
                        CF.NewRequestSubscribedResponse(StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, new List<ISubscribedPublisherInfo>(), 0, now, UserSessionStatusValues.Unverified, o, null);
                        return;
                    }
                    var publishers = store.Publishers.Where(p => r.PublisherRef == Guid.Empty ? store.Publisher(Guid.Empty, user) == p : p.Ref == r.PublisherRef);
                    var infos = publishers.Select(p => (ISubscribedPublisherInfo)SubscribedPublisher(p, user)).ToList();
                    var plan = user.PlanTitles > 0
                        ? new PaidSubscriptionDefinition { TableId = user.Id, TableGuid = user.Ref, UserRef = user.Ref, CountOfTitles = user.PlanTitles, CountOfProfessorQueries = user.PlanProfessorQueries, FriendlyName = "Reader plan" }
                        : null;
                    CF.NewRequestSubscribedResponse(StatusCode.OK, r.ProtocolId, r.SessionRef, infos, 0, now, UserSessionStatusValues.VALID, o, plan);
                    return;
                }
                case RequestPublisherTitles r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var publisher = store.Publisher(r.PublisherRef, user);
                    var infos = new List<ISubscribedPublisherInfo>();
                    if (publisher != null && user != null)
                        infos.Add(new SubscribedPublisherInfo(publisher.Ref, publisher.Name, Available(publisher, user, null).Select(t => (ISubscribedInfo)Info(t, null)).ToList(), new List<ISubscribedInfo>(), new List<IUserUploadedTitle>()));
                    CF.NewRequestPublisherTitlesResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, infos, now, Info(user), o);
                    return;
                }
                case RequestNextNPublisherTitles r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var publisher = store.Publisher(r.PublisherRef, user);
                    if (user == null || publisher == null)
                    {
                        CF.NewRequestNextNPublisherTitlesResponse(user == null ? StatusCode.InvalidAccess : StatusCode.FailedToGetPublisherInformation, r.ProtocolId, r.SessionRef, new SubscribedPublisherInfo(), now, Info(user), o);
                        return;
                    }
                    var batch = ReadBatch(r.Batch);
                    var all = Available(publisher, user, batch?.Query).OrderBy(t => t.Id).ToList();
                    var size = batch == null || batch.BatchSize <= 0 ? all.Count : batch.BatchSize;
                    IEnumerable<TitleRec> page = batch?.Action switch
                    {
                        ObdevexAction.Next or ObdevexAction.Append => all.Where(t => t.Id > batch.AnchorMainId).Take(size),
                        ObdevexAction.Previous or ObdevexAction.Prepend => all.Where(t => t.Id < batch.AnchorMainId).TakeLast(size),
                        _ => all.Take(size)
                    };
                    var info = new SubscribedPublisherInfo(publisher.Ref, publisher.Name, page.Select(t => (ISubscribedInfo)Info(t, null)).ToList(), new List<ISubscribedInfo>(), new List<IUserUploadedTitle>());
                    info.TotalTitles = all.Count;
                    CF.NewRequestNextNPublisherTitlesResponse(StatusCode.OK, r.ProtocolId, r.SessionRef, info, now, UserSessionStatusValues.VALID, o);
                    return;
                }
                case RequAccessCheck r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    CF.NewRequestCheckAccessResponse(store.Access(user, store.Title(r.TitleRef)), Info(user), o);
                    return;
                }
                case RequAccess r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var title = store.Title(r.TitleRef);
                    var status = store.Access(user, title);
                    if (status == StatusCode.OK && r.VersionRef != Guid.Empty && !title.Versions.Any(v => v.Ref == r.VersionRef))
                        status = StatusCode.InvalidVersionRefDetected;
                    CF.NewRequestAccessResponse(status, r.ProtocolId, r.SessionRef, r.TitleRef, r.VersionRef, Info(user), 0, o);
                    return;
                }
                case RequSplash r:
                {
                    // A title without splash pictures in the data gets empty pictures, not missing ones.
                    var user = store.UserOfSession(r.SessionRef);
                    var title = store.Title(r.TitleRef);
                    var status = store.Access(user, title);
                    var ok = status == StatusCode.OK;
                    CF.NewRequestSplashResponse(status, r.ProtocolId, r.SessionRef, (ok ? title.SplashPortrait : null) ?? Array.Empty<byte>(), (ok ? title.SplashLandscape : null) ?? Array.Empty<byte>(), Info(user), o);
                    return;
                }
                case RequBk r:
                {
                    var (user, status, version) = VersionAccess(r.SessionRef, r.VersionRef);
                    CF.NewRequestBookResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, status == StatusCode.OK ? BookFiles.Shells(store, version) : null, Info(user), o);
                    return;
                }
                case RequFile r:
                {
                    var (user, status, version) = VersionAccess(r.SessionRef, r.VersionRef);
                    if (status == StatusCode.OK)
                        CF.NewRequestFileResponse(StatusCode.OK, r.ProtocolId, r.SessionRef, r.VersionRef, r.Selector, version.Phrase, Info(user), o, BookFiles.FileOf(store, version));
                    else
                        CF.NewRequestFileResponse(StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, r.VersionRef, r.Selector, null, Info(user), o, null);
                    return;
                }
                case RequCh r:
                {
                    Thread.Sleep(ChunkPace);
                    var (user, status, version) = VersionAccess(r.SessionRef, r.VersionRef);
                    var rows = status == StatusCode.OK
                        ? BookFiles.RowsOf(store, version, r.TableIds, id => id >= r.StartRange && id <= r.EndRange)
                        : new List<ICorrelatedIds>();
                    CF.NewRequestChunkResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, r.StartRange, r.EndRange, r.TableIds, rows, Info(user), o);
                    return;
                }
                case RequRows r:
                {
                    var (user, status, version) = VersionAccess(r.SessionRef, r.VersionRef);
                    var wanted = (r.TransportRows ?? new List<int>()).ToHashSet();
                    var rows = status == StatusCode.OK
                        ? BookFiles.RowsOf(store, version, r.TableIds, wanted.Contains)
                        : new List<ICorrelatedIds>();
                    CF.NewRequestRowsResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, r.TableIds, rows, Info(user), o);
                    return;
                }
                case RequPan r:
                {
                    // The title's persistent document ids (its chapters' ids in its latest version, where the position of
                    // each is its chapter's head id) for the document table; the books carry no resource mappings.
                    var user = store.UserOfSession(r.SessionRef);
                    var title = store.Title(r.TitleRef);
                    var status = store.Access(user, title);
                    var pairs = new PanCollection();
                    if (status == StatusCode.OK && r.TableIds == TableRef.PanFromDoc)
                        pairs.Load(BookFiles.Chapters(store, title.Versions[^1]).Select(c => c.PersistentId));
                    var data = status == StatusCode.OK ? new RowSerializer().Serialize(TableRef.PanCollection, pairs) : null;
                    CF.NewRequestPanResponse(status, r.ProtocolId, r.SessionRef, r.TitleRef, r.TableIds, data, Info(user), o);
                    return;
                }
                case RequUpdate r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (fromTitle, from) = store.Version(r.StartingVersionRef);
                    var (toTitle, to) = store.Version(r.ResultingVersionRef);
                    var status = from == null || to == null || fromTitle != toTitle ? StatusCode.InvalidVersionRefDetected : store.Access(user, toTitle);
                    var sets = status == StatusCode.OK ? new List<byte[]> { BookFiles.UpdateInstructions(store, from, to) } : new List<byte[]>();
                    CF.NewRequestUpdateResponse(status, r.ProtocolId, r.SessionRef, r.StartingVersionRef, r.ResultingVersionRef, sets, Info(user), o);
                    return;
                }
                #endregion

                #region User content: notes, highlights, favourites, history
                case RequUc r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var status = user == null ? StatusCode.InvalidAccess : store.Version(r.VersionRef).version == null ? StatusCode.InvalidVersionRefDetected : StatusCode.OK;
                    var since = r.LastSyncTime;
                    var mine = status == StatusCode.OK ? store.UserContent.Where(x => x.UserId == user.Id && x.VersionRef == r.VersionRef).ToList() : new List<UcRow>();
                    var added = Group(mine.Where(x => !x.Deleted && x.Created > since));
                    var changed = Group(mine.Where(x => !x.Deleted && x.Created <= since && x.Modified > since));
                    var removed = Group(mine.Where(x => x.Deleted && x.Created <= since && x.Modified > since));
                    CF.NewRequestUCDownloadResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, now, added, changed, removed, Info(user), 0, o);
                    return;
                }
                case PutUc r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (title, version) = store.Version(r.VersionRef);
                    var status = user == null ? StatusCode.InvalidAccess
                        : version == null ? StatusCode.InvalidVersionRefDetected
                        : store.Access(user, title) != StatusCode.OK ? StatusCode.LicenseRestrictionReached
                        // Changes the client has not seen since its last sync: it must download them first (RequUc), then send again.
                        : store.UserContent.Any(x => x.UserId == user.Id && x.VersionRef == r.VersionRef && x.Modified > r.ServerTimeStamp) ? StatusCode.MetaActionNotFound
                        : StatusCode.OK;
                    if (status == StatusCode.OK)
                    {
                        Apply(user, r.VersionRef, r.NewTransportRows, now, deleted: false);
                        Apply(user, r.VersionRef, r.ModifiedTransportRows, now, deleted: false);
                        Apply(user, r.VersionRef, r.DeletedTransportRows, now, deleted: true);
                    }
                    CF.NewPutUCUploadResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, now, Info(user), 0, o);
                    return;
                }
                case RequestMigratableUC r:
                {
                    // Everything the user kept on an older version, for the app to carry over to the newer one.
                    var user = store.UserOfSession(r.SessionRef);
                    var status = user == null ? StatusCode.InvalidAccess : store.Version(r.VersionRef).version == null ? StatusCode.InvalidVersionRefDetected : StatusCode.OK;
                    var rows = status == StatusCode.OK ? Group(store.UserContent.Where(x => x.UserId == user.Id && x.VersionRef == r.VersionRef && !x.Deleted)) : new List<IUCTableRows>();
                    CF.NewRequestMigrationUCDownloadResponse(status, r.ProtocolId, r.SessionRef, r.VersionRef, rows, new List<IUCTableRows>(), new List<IUCTableRows>(), Info(user), 0, o);
                    return;
                }
                case DeleteHistory r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    if (user != null)
                        foreach (var row in store.UserContent.Where(x => x.UserId == user.Id && x.VersionRef == r.VersionRef && x.Table == TableRef.GenericHistoryItem && !x.Deleted))
                        {
                            row.Deleted = true;
                            row.Modified = now;
                        }
                    CF.NewDeleteHistoryResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, (short)Info(user), 0, o);
                    return;
                }
                #endregion

                #region Community: user forms and their attachments
                case PutUserFormsUpload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var list = r._UserFormSubmissions ?? new List<UserFormSubmission>();
                    // A submission may name only titles its author can read now.
                    var status = user == null ? StatusCode.InvalidAccess
                        : list.Any(s => r.SubmissionToTitles != null && r.SubmissionToTitles.TryGetValue(s.TableGuid, out var refs) && refs != null
                            && refs.Any(t => store.Access(user, store.Title(t)) != StatusCode.OK)) ? StatusCode.NoAccess : StatusCode.OK;
                    if (status == StatusCode.OK)
                        foreach (var s in list)
                            SaveSubmission(user, s, r, now);
                    CF.NewDoUserFormsUploadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case PutUserFormsDownload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var title = store.Title(r.TitleRef);
                    var status = user == null ? StatusCode.InvalidAccess : store.Access(user, title);
                    var since = r.ServerTimeStamp;
                    var ofTitle = status == StatusCode.OK ? store.Submissions.Where(s => s.TitleRefs.Contains(r.TitleRef) && s.Modified > since).ToList() : new List<SubmissionRec>();
                    var submissions = ofTitle.Where(s => !s.Rejected).Select(s => (IUserFormSubmission)Submission(s, user)).ToList();
                    var rejections = ofTitle.Where(s => s.Rejected && s.UserId == user.Id).Select(s => (IUserFormSubmission)Submission(s, user)).ToList();
                    var definitions = status == StatusCode.OK ? store.FormDefinitions.Where(d => d.PublisherId == title.PublisherId).Select(d => (IUserFormDefinition)Definition(d)).ToList() : new List<IUserFormDefinition>();
                    CF.NewDoUserFormsDownloadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o, submissions, definitions, rejections);
                    return;
                }
                case PutUserFormAttachmentUpload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var submission = store.Submissions.FirstOrDefault(s => s.Ref == r.UserFormSubmissionRef);
                    var status = user == null ? StatusCode.InvalidAccess : submission == null ? StatusCode.InvalidInputParameter : submission.UserId != user.Id ? StatusCode.NoAccess : StatusCode.OK;
                    if (status == StatusCode.OK)
                    {
                        foreach (var a in r._Attachments ?? new List<UserFormSubmissionAttachment>())
                        {
                            var existing = store.Attachments.FirstOrDefault(x => x.Ref == a.TableGuid && a.TableGuid != Guid.Empty);
                            if (existing == null)
                            {
                                existing = new AttachmentRec { Id = Store.NextId(store.Attachments, x => x.Id), Ref = a.TableGuid == Guid.Empty ? Guid.NewGuid() : a.TableGuid, SubmissionId = submission.Id, Created = now };
                                store.Attachments.Add(existing);
                            }
                            existing.Name = a.Name;
                            existing.Extension = a.AttachmentExtension;
                            existing.Data = a.AttachmentData;
                            existing.Modified = now;
                        }
                        submission.Modified = now;
                    }
                    CF.NewDoUserFormAttachmentUploadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case PutUserFormAttachmentDownload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var submission = store.Submissions.FirstOrDefault(s => s.Ref == r.UserFormSubmissionRef);
                    var status = user == null ? StatusCode.InvalidAccess : submission == null ? StatusCode.InvalidInputParameter : store.Access(user, store.Title(r.TitleRef));
                    var attachments = status == StatusCode.OK
                        ? store.Attachments.Where(a => a.SubmissionId == submission.Id).Select(a => (IUserFormSubmissionAttachment)new UserFormSubmissionAttachment
                        {
                            TableId = a.Id, TableGuid = a.Ref, UserFormSubmissionId = submission.Id, Name = a.Name, AttachmentExtension = a.Extension,
                            AttachmentData = a.Data, CreationDate = Utc(a.Created), LastModificationDate = Utc(a.Modified)
                        }).ToList()
                        : new List<IUserFormSubmissionAttachment>();
                    CF.NewDoUserFormAttachmentDownloadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o, attachments);
                    return;
                }
                case PutUserReadReceiptUpload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var submission = store.Submissions.FirstOrDefault(s => s.Ref == r.UserFormSubmissionRef);
                    var status = user == null ? StatusCode.InvalidAccess : submission == null ? StatusCode.InvalidInputParameter : StatusCode.OK;
                    if (status == StatusCode.OK && !submission.ReadBy.Contains(user.Id))
                        submission.ReadBy.Add(user.Id);
                    CF.NewDoUserReadReceiptUploadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                #endregion

                #region Global notes
                case GetGlobalNotesForVersion r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (title, version) = store.Version(r.VersionRef);
                    var status = user == null ? StatusCode.InvalidAccess : version == null ? StatusCode.InvalidVersionRefDetected : store.Access(user, title);
                    var notes = status == StatusCode.OK
                        ? store.GlobalNotes.Where(n => n.VersionRef == r.VersionRef && n.Modified > r.LastSync && (n.IsVisible || n.UserId == user.Id)).ToList()
                        : new List<GlobalNoteRec>();
                    CF.NewDoGetGlobalNotesForVersionResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o,
                        notes.Select(n => (IGlobalNote)new GlobalNote
                        {
                            TableId = n.Id, TableGuid = n.Ref, VersionId = version.Id, UserId = n.UserId, State = n.State, Type = n.Type, Name = n.Name,
                            Note = n.Note, Breadcrumb = n.Breadcrumb, IsVisible = n.IsVisible, CreationDate = Utc(n.Created), LastModified = Utc(n.Modified)
                        }).ToList(),
                        notes.SelectMany(n => n.Ranges.Select(x => (IGlobalNoteRange)new GlobalNoteRange
                        {
                            TableId = x.Id, TableGuid = x.Ref, GlobalNoteId = n.Id, DocumentId = x.DocumentId, StartTermIndex = x.StartTermIndex,
                            StartTermCharacterIndex = x.StartTermCharacterIndex, EndTermIndex = x.EndTermIndex, EndTermCharacterIndex = x.EndTermCharacterIndex
                        })).ToList());
                    return;
                }
                case PutGlobalNote r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (title, version) = store.Version(r.VersionRef);
                    var status = user == null ? StatusCode.InvalidAccess : version == null ? StatusCode.InvalidVersionRefDetected : store.Access(user, title);
                    if (status == StatusCode.OK)
                        foreach (var n in r._Notes ?? new List<GlobalNote>())
                        {
                            var rec = store.GlobalNotes.FirstOrDefault(x => x.Ref == n.TableGuid && n.TableGuid != Guid.Empty);
                            if (rec != null && rec.UserId != user.Id)
                                continue;
                            if (rec == null)
                            {
                                rec = new GlobalNoteRec { Id = Store.NextId(store.GlobalNotes, x => x.Id), Ref = n.TableGuid == Guid.Empty ? Guid.NewGuid() : n.TableGuid, UserId = user.Id, VersionRef = r.VersionRef, Created = now };
                                store.GlobalNotes.Add(rec);
                            }
                            rec.State = n.State;
                            rec.Type = n.Type;
                            rec.Name = n.Name;
                            rec.Note = n.Note;
                            rec.Breadcrumb = n.Breadcrumb;
                            rec.IsVisible = n.IsVisible;
                            rec.Modified = now;
                            // The ranges of a note name it by the id the app gave it.
                            var ranges = (r._Ranges ?? new List<GlobalNoteRange>()).Where(x => x.GlobalNoteId == n.TableId).ToList();
                            // Each stored range gets an id of its own, which the app keys it by.
                            var next = Store.NextId(store.GlobalNotes.SelectMany(g => g.Ranges), x => x.Id);
                            if (ranges.Count > 0)
                                rec.Ranges = ranges.Select((x, i) => new GlobalNoteRangeRec
                                {
                                    Id = next + i, Ref = x.TableGuid == Guid.Empty ? Guid.NewGuid() : x.TableGuid, DocumentId = x.DocumentId, StartTermIndex = x.StartTermIndex,
                                    StartTermCharacterIndex = x.StartTermCharacterIndex, EndTermIndex = x.EndTermIndex, EndTermCharacterIndex = x.EndTermCharacterIndex
                                }).ToList();
                        }
                    CF.NewPutGlobalNoteResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                #endregion

                #region Announcements
                case GetAnnouncements r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var publisher = store.Publisher(r.PublisherRef, user);
                    var status = user == null ? StatusCode.InvalidAccess : publisher == null ? StatusCode.FailedToGetPublisherInformation : StatusCode.OK;
                    var list = status == StatusCode.OK ? store.Announcements.Where(a => a.PublisherId == publisher.Id).ToList() : new List<AnnouncementRec>();
                    var changed = list.Where(a => a.Modified > r.ServerTimeStamp || store.Comments.Any(c => c.AnnouncementId == a.Id && c.Created > r.ServerTimeStamp)).ToList();
                    var comments = store.Comments.Where(c => changed.Any(a => a.Id == c.AnnouncementId) && (c.State == 0 || c.UserId == user?.Id))
                        .Select(c => (IAnnouncementComment)new AnnouncementComment { TableId = c.Id, AnnouncementId = c.AnnouncementId, CommentState = c.State, Content = c.Content }).ToList();
                    var tags = changed.ToDictionary(a => a.Ref, a => (IEnumerable<ITag>)a.Tags.Select((t, i) => (ITag)new Tag { TableId = a.Id * 1000 + i, AnnouncementId = a.Id, Value = t, Active = true }).ToList());
                    CF.NewGetAnnouncementsResponse(status, changed.Select(a => Announcement(a, user)).ToList(), new List<IAnnouncement>(), comments, tags, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case GetAnnouncementScores r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var publisher = store.Publisher(r.PublisherRef, user);
                    var scores = new Dictionary<Guid, int>();
                    if (user != null && publisher != null)
                        foreach (var a in store.Announcements.Where(a => a.PublisherId == publisher.Id && a.AllowScoreDisplay))
                        {
                            var ratings = store.Ratings.Where(x => x.AnnouncementId == a.Id).ToList();
                            scores[a.Ref] = ratings.Count == 0 ? 0 : (int)Math.Round(ratings.Average(x => x.Value));
                        }
                    CF.NewGetAnnouncementScoresResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, scores, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case GetAnnouncementAttachments r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var a = store.Announcements.FirstOrDefault(x => x.Ref == r.AnnouncementRef);
                    var status = user == null ? StatusCode.InvalidAccess : a == null ? StatusCode.InvalidInputParameter : StatusCode.OK;
                    var attachments = status == StatusCode.OK
                        ? a.Attachments.Where(x => x.Added > r.LastAttachmentRequestDate).Select(x => (IAnnouncementAttachment)new AnnouncementAttachment { TableGuid = x.Ref, Name = x.Name, AttachmentExtension = x.Extension, AttachmentData = x.Data }).ToList()
                        : new List<IAnnouncementAttachment>();
                    CF.NewGetAnnouncementAttachmentsResponse(status, attachments, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case PutAnnouncementReadReceiptUpload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var a = store.Announcements.FirstOrDefault(x => x.Ref == r.AnnouncementRef);
                    var status = user == null ? StatusCode.InvalidAccess : a == null ? StatusCode.InvalidInputParameter : StatusCode.OK;
                    if (status == StatusCode.OK && !a.ReadBy.Contains(user.Id))
                        a.ReadBy.Add(user.Id);
                    CF.NewAnnouncementReadReceiptUploadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case PutAnnouncementCommentUpload r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var a = store.Announcements.FirstOrDefault(x => x.Id == r.AnnouncementId);
                    var status = user == null ? StatusCode.InvalidAccess : a == null ? StatusCode.InvalidInputParameter
                        : !a.AllowComments || string.IsNullOrWhiteSpace(r.Comment) ? StatusCode.NoAccess : StatusCode.OK;
                    AnnouncementComment reply = null;
                    if (status == StatusCode.OK)
                    {
                        var c = new CommentRec { Id = Store.NextId(store.Comments, x => x.Id), AnnouncementId = a.Id, UserId = user.Id, Content = r.Comment, State = 0, Created = now };
                        store.Comments.Add(c);
                        reply = new AnnouncementComment { TableId = c.Id, AnnouncementId = a.Id, CommentState = c.State, Content = c.Content };
                    }
                    CF.NewAnnouncementCommentUploadResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, reply, o);
                    return;
                }
                case PutAnnouncementRating r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var a = store.Announcements.FirstOrDefault(x => x.Ref == r.AnnouncementRef);
                    var status = user == null ? StatusCode.InvalidAccess : a == null ? StatusCode.InvalidInputParameter : StatusCode.OK;
                    if (status == StatusCode.OK)
                    {
                        store.Ratings.RemoveAll(x => x.UserId == user.Id && x.AnnouncementId == a.Id);
                        store.Ratings.Add(new RatingRec { UserId = user.Id, AnnouncementId = a.Id, Value = r.Rating });
                    }
                    CF.NewPutAnnouncementRatingResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                #endregion

                #region Books uploaded by users, and the professor chat
                case UploadUserBook r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (status, book) = user == null ? (StatusCode.InvalidAccess, null) : UserBooks.Upload(store, user, r.BookName, r.FileName, r.BookBytes);
                    CF.NewUploadUserBookResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o, r.BookName, book?.TitleRef ?? Guid.Empty, book?.VersionRef ?? Guid.Empty);
                    return;
                }
                case GetProcessingUserTitles r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var list = user == null ? new List<IUserUploadedTitle>() : store.UserBooks.Where(b => b.UserId == user.Id).Select(b => (IUserUploadedTitle)UserBooks.Info(b)).ToList();
                    CF.NewGetProcessingUserTitlesResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, Info(user), 0, o, list);
                    return;
                }
                case DeleteUserTitle r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var status = user == null ? StatusCode.InvalidAccess : UserBooks.Delete(store, user, r.UserUploadedTitleRef) ? StatusCode.OK : StatusCode.FailedToRemoveVersion;
                    CF.NewProcessDeleteUserTitleResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                case GetChatTitlesRequest r:
                {
                    // The request names no session: every prepared version is listed.
                    var list = store.Titles.SelectMany(t => t.Versions.Where(v => v.ProfessorState == ProfessorProcessingState.Processed)
                        .Select(v => new ChatTitle { TableId = v.Id, TableGuid = v.Ref, VersionId = v.Ref, Title = t.Name + " (" + v.Name + ")", CreationDate = Utc(v.Date), IsActive = true })).ToList();
                    CF.NewGetChatTitlesResponse(StatusCode.OK, list, UserSessionStatusValues.Unverified, o);
                    return;
                }
                case GetChatModelsRequest r:
                {
                    var models = new List<ChatModel> { new ChatModel { TableId = 1, TableGuid = Professor.ModelGuid, Id = Professor.ModelId, Name = "Book text (sentences of the book)", CreationDate = Utc(store.Titles.Select(t => t.Versions.Min(v => v.Date)).DefaultIfEmpty(now).Min()), IsActive = true } };
                    CF.NewGetChatModelsResponse(StatusCode.OK, models, UserSessionStatusValues.Unverified, o);
                    return;
                }
                case GetChatTitleStateRequest r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    var (_, version) = store.Version(r.VersionRef);
                    CF.NewGetChatTitleStateResponse(version == null ? StatusCode.InvalidVersionRefDetected : StatusCode.OK, r.VersionRef, version?.ProfessorState ?? ProfessorProcessingState.FAILED, Info(user), o);
                    return;
                }
                case PostProcessBook r:
                {
                    var (user, status, version) = VersionAccess(r.SessionRef, r.VersionRef);
                    if (status == StatusCode.OK && version.ProfessorState != ProfessorProcessingState.Processed)
                        Professor.Prepare(store, version);
                    CF.NewPostProcessBookResponse(status, r.ProtocolId, r.SessionRef, Info(user), 0, o);
                    return;
                }
                #endregion

                #region Licence keys and payments: refused / unpaid
                case RegisterOfflinePackageReq r:
                    CF.NewOfflinePackageRegistrationResponse(StatusCode.NoAccess, r.ProtocolId, null, Guid.Empty, 0, o, Info(store.UserOfSession(r.SessionRef)));
                    return;
                case RedeemOfflinePackage r:
                    CF.NewOfflinePackageRedemptionResponse(StatusCode.InvalidAccess, r.ProtocolId, null, 0, o, UserSessionStatusValues.Unverified);
                    return;
                case RequProducts r:
                {
                    var user = store.UserOfSession(r.SessionRef);
                    CF.NewRequestProductsResponse(user != null ? StatusCode.OK : StatusCode.InvalidAccess, r.ProtocolId, r.SessionRef, new List<IProductInfo>(), Info(user), o);
                    return;
                }
                case RequTransactionRef r:
                    CF.NewTransactionRefResponse(StatusCode.InsufficientAccount, r.ProtocolId, Guid.Empty, Info(store.UserOfSession(r.SessionRef)), o);
                    return;
                case PutPurchaseIntent r:
                {
                    // The intent is only recorded: it grants nothing, and the store stand-in never takes its payment.
                    var user = store.UserOfSession(r.SessionRef);
                    var publisher = store.Publisher(r.PublisherRef, user);
                    var status = user == null ? StatusCode.InvalidAccess
                        : publisher == null ? StatusCode.FailedToGetPublisherInformation
                        : string.IsNullOrWhiteSpace(r.ProductCode) ? StatusCode.InvalidInputParameter
                        : StatusCode.OK;
                    var intent = new PurchaseIntentRec { Ref = Guid.NewGuid(), UserId = user?.Id ?? 0, PublisherId = publisher?.Id ?? 0, StoreId = r.StoreId, ProductCode = r.ProductCode, Created = now };
                    if (status == StatusCode.OK)
                        store.PurchaseIntents.Add(intent);
                    CF.NewPutPurchaseIntentResponse(status, r.ProtocolId, r.SessionRef, r.PublisherRef, r.StoreId, r.ProductCode, status == StatusCode.OK ? intent.Ref : Guid.Empty, Info(user), o);
                    return;
                }
                case PutPurchaseConfirm r:
                    CF.NewPutPurchaseConfirmResponse(StatusCode.InsufficientAccount, r.ProtocolId, r.SessionRef, Info(store.UserOfSession(r.SessionRef)), o);
                    return;
                case PutPurchase r:
                    CF.NewPutPurchaseResponse(StatusCode.InsufficientAccount, r.ProtocolId, r.SessionRef, Info(store.UserOfSession(r.SessionRef)), o);
                    return;
                case PutCancelIntent r:
                {
                    // Nothing was ever paid: cancelling closes the user's open intent.
                    var user = store.UserOfSession(r.SessionRef);
                    var intent = store.PurchaseIntents.FirstOrDefault(x => user != null && x.UserId == user.Id && x.Ref == r.TransactionRef && !x.Cancelled);
                    if (intent != null)
                        intent.Cancelled = true;
                    CF.NewPutCancelIntentResponse(user == null ? StatusCode.InvalidAccess : intent == null ? StatusCode.InvalidInputParameter : StatusCode.OK, r.ProtocolId, r.SessionRef, Info(user), o);
                    return;
                }
                case PutAppReceipt r:
                    CF.NewPutAppReceiptResponse(StatusCode.InsufficientAccount, r.ProtocolId, r.SessionRef, new List<IReceiptError>(), Info(store.UserOfSession(r.SessionRef)), o);
                    return;
                case RequTransactionDetails r:
                    CF.NewTransactionDetailsResponse(StatusCode.InsufficientAccount, r.ProtocolId, Guid.Empty, null, null, null, UserSessionStatusValues.Unverified, o);
                    return;
                #endregion

                default:
                    // Publishing requests (PutCh, PutPan, PutTitle, PutVersion, RequBuildShell ...) are not the app's: refused.
                    CF.NewCommunicationErrorResponse(StatusCode.NoAccess, P, o);
                    return;
            }
        }

        #region Helpers

        (StatusCode, SessionRec, UserRec) Login(string userName, string password, Guid sessionRef, Guid licenseRef, string deviceId, string description, string appConfigId)
        {
            if (licenseRef != Guid.Empty)
                return (StatusCode.InvalidAccess, null, null);
            var user = store.UserByName(userName);
            if (user == null)
                return (StatusCode.InvalidCredentials, null, null);
            // A remembered login sends its session and the salted value it stored with PutHash.
            var remembered = store.Session(sessionRef);
            if (remembered != null && remembered.UserId == user.Id && !string.IsNullOrEmpty(remembered.RememberHash) && remembered.RememberHash == password)
            {
                remembered.LastSeen = DateTime.UtcNow;
                remembered.DeviceId = deviceId;
                return (StatusCode.OK, remembered, user);
            }
            if (!PasswordHash.ValidatePassword(password, user.PasswordHash))
                return (StatusCode.InvalidCredentials, null, null);
            return (StatusCode.OK, NewSession(user, deviceId, description, appConfigId), user);
        }

        SessionRec NewSession(UserRec user, string deviceId, string description, string appConfigId)
        {
            var session = new SessionRec { Ref = Guid.NewGuid(), UserId = user.Id, DeviceId = deviceId, Description = description, AppConfigId = appConfigId, Created = DateTime.UtcNow, LastSeen = DateTime.UtcNow };
            store.Sessions.Add(session);
            return session;
        }

        /// <summary>Publisher rights of a user: none of the stand-in's users manage anything.</summary>
        List<PermissionComm> Permissions(UserRec user) => new List<PermissionComm>();

        (UserRec, StatusCode, VersionRec) VersionAccess(Guid sessionRef, Guid versionRef)
        {
            var user = store.UserOfSession(sessionRef);
            var (title, version) = store.Version(versionRef);
            if (user == null)
                return (null, StatusCode.InvalidAccess, version);
            if (version == null)
                return (user, StatusCode.InvalidVersionRefDetected, null);
            return (user, store.Access(user, title), version);
        }

        LibraryConfigComm LibraryConfig(PublisherRec p) => new LibraryConfigComm
        {
            TableId = p.Id, PublisherId = p.Id, PublisherRef = p.Ref, BrandKey = p.BrandKey, Version = "1",
            PrintMaxWordCount = p.PrintMaxWordCount, CopyMaxWordCountDaily = p.CopyMaxWordCountDaily, ProductIdPrefix = "", StripePublicKey = "", StripePublicKeyTest = "", StripeStoreUrl = StoreUrl, StripeStoreUrlTest = StoreUrl,
            IsIapenabled = false, IsAnonymousEnabled = p.AnonymousEnabled, IsLoginEmailBased = false,
            // The app honours its configOverride file (the address of this server) only while this stays true.
            IsServerUrlOverrideable = true,
            IsRememberMeAllowed = true, AuthorizationId = (int)AuthProviderType.RALROZA, AuthorizationMethod = (int)AuthMethodType.KeepUpToDate,
            IsMicrosoftSsoEnabled = store.Users.Any(u => u.PublisherId == p.Id && !string.IsNullOrEmpty(u.SsoName)),
            UserTitlesEnabled = true, Urlprefix = "", Theme = "", BuiltInLinkingOverride = "", BuiltInServerOverride = "", MicrosoftTenantOverride = "",
            LastModified = Utc(store.Titles.Where(t => t.PublisherId == p.Id).SelectMany(t => t.Versions).Select(v => v.Date).DefaultIfEmpty(new DateTime(2024, 1, 2)).Max())
        };

        SubscribedPublisherInfo SubscribedPublisher(PublisherRec p, UserRec user)
        {
            var subscribed = store.Titles.Where(t => t.PublisherId == p.Id && t.OwnerUserId == 0)
                .Select(t => (title: t, sub: store.Subscription(user, t))).Where(x => x.sub != null)
                .Select(x => (ISubscribedInfo)Info(x.title, x.sub)).ToList();
            var books = store.UserBooks.Where(b => b.UserId == user.Id).ToList();
            var uploaded = books.Where(b => b.State == Store.UserBookReady).Select(b => store.Titles.FirstOrDefault(t => t.Id == b.TitleId)).Where(t => t != null)
                .Select(t => (ISubscribedInfo)Info(t, new SubscriptionRec { UserId = user.Id, TitleId = t.Id, Start = t.Versions.First().Date, End = DateTime.MinValue })).ToList();
            var info = new SubscribedPublisherInfo(p.Ref, p.Name, subscribed, uploaded, books.Select(b => (IUserUploadedTitle)UserBooks.Info(b)).ToList());
            info.TotalTitles = subscribed.Count;
            return info;
        }

        /// <summary>Titles of the publisher the user cannot read now (the "available titles" of the library), filtered by a name query.</summary>
        IEnumerable<TitleRec> Available(PublisherRec p, UserRec user, string query) =>
            store.Titles.Where(t => t.PublisherId == p.Id && t.OwnerUserId == 0 && store.Access(user, t) != StatusCode.OK
                && (string.IsNullOrWhiteSpace(query) || t.Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)));

        SubscribedInfo Info(TitleRec t, SubscriptionRec sub)
        {
            var versions = t.Versions.Select(v => (IVersionInfo)new VersInfo(v.Ref, Meta(t, v), v.Status)).ToList();
            var info = new SubscribedInfo(t.Ref,
                Utc(sub?.Start ?? DateTime.MinValue), Utc(sub?.End ?? DateTime.MinValue),
                sub?.OfflineAccessDuration ?? 0, sub?.DurationType ?? 0, sub?.OfflineLogins ?? 0, sub?.ContentPermissions ?? 0, sub?.AccessAfterExpiration ?? false,
                versions, t.Name, "", "", t.Name);
            info.SplashpageLandscape = Array.Empty<byte>();
            info.SplashpagePortrait = Array.Empty<byte>();
            return info;
        }

        byte[] Meta(TitleRec t, VersionRec v) => new RowSerializer().Serialize(TableRef.VersionMeta, new VersionMeta
        {
            Title = t.Name, Creator = t.Creator, Publisher = store.Publishers.FirstOrDefault(p => p.Id == t.PublisherId)?.Name ?? "",
            Date = Utc(v.Date), Description = t.Description + " " + v.Name + ".", Language = t.Language, Identifier = v.Ref.ToString(),
            Type = "Text", Format = "text/html", Rights = "", Source = "", Subject = "", Coverage = "", Contributor = "", Extent = "", URL = "",
            CoverImage = Array.Empty<byte>(), BackgroundImage = Array.Empty<byte>()
        });

        static ObdevexBatch ReadBatch(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<ObdevexBatch>(bytes, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        static List<IUCTableRows> Group(IEnumerable<UcRow> rows) =>
            rows.GroupBy(x => x.Table).Select(g => (IUCTableRows)new UCTableRows(g.Key, g.Select(x => (IUCDataRow)new UCDataRow(x.RowRef, x.Data)).ToList())).ToList();

        void Apply(UserRec user, Guid versionRef, List<UCTableRows> tables, DateTime now, bool deleted)
        {
            foreach (var table in tables ?? new List<UCTableRows>())
                foreach (var row in table.TransportRows ?? new List<UCDataRow>())
                {
                    var rec = store.UserContent.FirstOrDefault(x => x.UserId == user.Id && x.VersionRef == versionRef && x.Table == table.TableReference && x.RowRef == row.RowReference);
                    if (rec == null)
                    {
                        rec = new UcRow { UserId = user.Id, VersionRef = versionRef, Table = table.TableReference, RowRef = row.RowReference, Created = now };
                        store.UserContent.Add(rec);
                    }
                    if (row.Data != null && row.Data.Length > 0)
                        rec.Data = row.Data;
                    rec.Deleted = deleted;
                    rec.Modified = now;
                }
        }

        void SaveSubmission(UserRec user, UserFormSubmission s, PutUserFormsUpload r, DateTime now)
        {
            var rec = store.Submissions.FirstOrDefault(x => x.Ref == s.TableGuid && s.TableGuid != Guid.Empty);
            if (rec != null && rec.UserId != user.Id)
                return;
            if (rec == null)
            {
                rec = new SubmissionRec { Id = Store.NextId(store.Submissions, x => x.Id), Ref = s.TableGuid == Guid.Empty ? Guid.NewGuid() : s.TableGuid, UserId = user.Id, Created = now };
                store.Submissions.Add(rec);
            }
            if (r.SubmissionToTitles != null && r.SubmissionToTitles.TryGetValue(s.TableGuid, out var titles) && titles != null)
                rec.TitleRefs = titles.ToList();
            if (r.SubmissionToVersionRef != null && r.SubmissionToVersionRef.TryGetValue(s.TableGuid, out var versionRef))
                rec.VersionRef = versionRef;
            if (rec.TitleRefs.Count == 0 && rec.VersionRef != Guid.Empty && store.Version(rec.VersionRef).title is TitleRec t)
                rec.TitleRefs.Add(t.Ref);
            var definition = r.SubmissionToUserFormDefinitionRef != null && r.SubmissionToUserFormDefinitionRef.TryGetValue(s.TableGuid, out var defRef)
                ? store.FormDefinitions.FirstOrDefault(d => d.Ref == defRef) : null;
            rec.DefinitionId = definition?.Id ?? s.UserFormDefinitionId;
            rec.Submission = s.Submission;
            rec.State = (short)SubmissionState.Received;
            rec.DeepLink = s.DeepLink;
            rec.BreadCrumb = s.BreadCrumb;
            rec.SegmentId = s.SegmentId;
            rec.ReadReceiptNeeded = s.UserReadReceiptNeeded;
            rec.Modified = now;
        }

        /// <summary>A submission as the user gets it: a read receipt is no longer needed from who sent one.</summary>
        UserFormSubmission Submission(SubmissionRec s, UserRec user) => new UserFormSubmission
        {
            TableId = s.Id, TableGuid = s.Ref, UserId = s.UserId, VersionId = store.Version(s.VersionRef).version?.Id, SegmentId = s.SegmentId,
            UserReadReceiptNeeded = s.ReadReceiptNeeded == true && s.ReadBy.Contains(user.Id) ? false : s.ReadReceiptNeeded, CreationDate = Utc(s.Created), LastModificationDate = Utc(s.Modified), SubmissionState = s.State,
            Submission = s.Submission, UserFormDefinitionId = s.DefinitionId, DeepLink = s.DeepLink, LastModificationUserId = s.UserId, BreadCrumb = s.BreadCrumb
        };

        static UserFormDefinition Definition(FormDefinitionRec d) => new UserFormDefinition
        {
            TableId = d.Id, TableGuid = d.Ref, PublisherId = d.PublisherId, FormType = d.FormType, CreationDate = Utc(d.Created), IsActive = true,
            DataSchema = d.DataSchema, ReaderUiSchema = d.ReaderUiSchema, DashboardUiSchema = d.DashboardUiSchema
        };

        static IAnnouncement Announcement(AnnouncementRec a, UserRec user) => new Announcement
        {
            TableId = a.Id, TableGuid = a.Ref, Title = a.Title, Content = a.Content, AllowComments = a.AllowComments, AllowScoreDisplay = a.AllowScoreDisplay,
            IsNew = !a.ReadBy.Contains(user.Id)
        };

        #endregion
    }
}
