/*
 * Serves the "migration/" routes, which move a user's content from one book version (VersionFrom)
 * to another (VersionTo) and let the user work through the conflicts. ExecuteMigration builds an
 * ActiveMigration and stores it in AuthorizedSession.CurrentMigrations, keyed by VersionTo. Each
 * later route re-binds the presenter to that entry, and to both books from BookPool, through
 * SetMigration before acting. CompleteMigration runs when there are no conflicts or on exit. It
 * saves progress, resyncs the new version, drops both books from the pool and removes the
 * migration. Initialize must run first, because it builds Configuration and Presenter from the
 * authorized user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Model.sqlitenet.MetaUserContent;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.ViewHandlers
{
    public class MigrationHandler : RouteHandler
    {
        MigrationPresenter Presenter;
        /// <summary>
        /// Passed to every BookPool lookup and removal in this handler.
        /// </summary>
        IConfiguration Configuration;

        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            // Depends on AuthorizedSession.User, so this handler needs a logged-in session.
            Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            // Guid.Parse throws if SessionUID is not in a GUID format.
            var syncManager = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Swift, Guid.Parse(AuthorizedSession.User.SessionUID));
            Presenter = new MigrationPresenter(syncManager, this.Configuration);
        }

        [ViewRoute("migration/executeMigration", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ExecuteMigration(Request<ExecuteMigration> request)
        {
            ExecuteMigrationR result = new ExecuteMigrationR();
            ExecuteMigration data = request.Data;

            // Left empty when a version's book is not in the pool, and passed to ActiveMigration
            // as-is.
            HashSet<Guid> olderIdentifiers = new HashSet<Guid>();
            HashSet<Guid> newerIdentifiers = new HashSet<Guid>();
            // The user-content sync runs only for versions whose book the pool returns.
            if (ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom,Configuration) != null)
            {
                olderIdentifiers = PrepareVersion(data.MigrationSet.VersionFrom);
            }
            if (ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration) != null)
            {
                newerIdentifiers = PrepareVersion(data.MigrationSet.VersionTo);
            }

            // The three sets from the presenter are passed to ActiveMigration in order, Item1
            // through Item3.
            Tuple<HashSet<int>, HashSet<int>, HashSet<int>> deltaHashSets = this.Presenter.GetDeltaHashSets(data.MigrationSet.VersionFrom, data.MigrationSet.VersionTo);
            ActiveMigration migration = new ActiveMigration(   Configuration,
                                                                ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom,Configuration),
                                                                ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo,Configuration), 
                                                                deltaHashSets.Item1, deltaHashSets.Item2, deltaHashSets.Item3,
                                                                olderIdentifiers, newerIdentifiers);
            // An existing migration for the same VersionTo is replaced, so restarting a migration
            // to that target discards the earlier one.
            if (AuthorizedSession.CurrentMigrations.ContainsKey(data.MigrationSet.VersionTo))
            {
                AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo] = migration;
            }
            else
            {
                AuthorizedSession.CurrentMigrations.Add(data.MigrationSet.VersionTo, migration);
            }

            // Binds the presenter to the migration and both books; GenerateConflicts and the
            // getters below work on that binding.
            this.Presenter.SetMigration( migration,
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom,Configuration),
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo,Configuration));
            // Assumed true. GenerateConflicts returning false means conflicts remain, so the
            // client gets the first conflict, both books' styles and scripts, and the migration
            // set. Otherwise the migration is completed at once.
            result.AutomaticallyResolved = true;
            if (!this.Presenter.GenerateConflicts())
            {
                result.FirstConflict = this.Presenter.GetFirstConflict();
                result.FromStyle = this.Presenter.GetStylesheet(MigratingBook.Older);
                result.ToStyle = this.Presenter.GetStylesheet(MigratingBook.Newer);
                result.FromJavascript = this.Presenter.GetJavascript(MigratingBook.Older);
                result.ToJavascript = this.Presenter.GetJavascript(MigratingBook.Newer);
                result.MigrationSet = migration.ToMigrationSet(AuthorizedSession.User.Id) as MigrationSet;
                result.AutomaticallyResolved = false;
            }
            else
            {
                // Completion removes the CurrentMigrations entry, so later routes for this
                // VersionTo find no migration.
                this.CompleteMigration(data.MigrationSet);
            }


            return request.Response(result);
        }

        [ViewRoute("migration/navigateConflict", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response NavigateConflict(Request<ConflictRequest> request)
        {
            ConflictRequestR result = new ConflictRequestR();
            ConflictRequest data = request.Data;

            // Every route after ExecuteMigration reads the stored migration by VersionTo and
            // re-binds the presenter before acting.
            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo],
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom, Configuration),
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration));

            MigrationConflict conflict = null;
            // Any Navigation value not listed falls to the default and returns the first conflict.
            switch (data.Navigation)
            {
                case ConflictNavigation.Last:
                    conflict = this.Presenter.GetLastConflict();
                    break;
                case ConflictNavigation.Next:
                    conflict = this.Presenter.GetNextConflict();
                    break;
                case ConflictNavigation.Previous:
                    conflict = this.Presenter.GetPreviousConflict();
                    break;
                case ConflictNavigation.Specific:
                    // Only Specific uses data.Page.
                    conflict = this.Presenter.GetSpecificConflict(data.Page);
                    break;
                default:
                    conflict = this.Presenter.GetFirstConflict();
                    break;
            }

            result.NewConflict = conflict;
            return request.Response(result);
        }

        [ViewRoute("migration/manipulateModel", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ManipulateModel(Request<ManipulateModel> request)
        {
            ManipulateModelR result = new ManipulateModelR();
            ManipulateModel data = request.Data;

            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo],
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom, Configuration),
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration));

            // A Manipulation value not listed changes nothing, but the current conflict is still
            // returned.
            switch (data.Manipulation)
            {
                case ManipulateType.Cancel:
                    this.Presenter.CancelModel();
                    break;
                case ManipulateType.Save:
                    this.Presenter.SaveModel();
                    break;
                case ManipulateType.Delete:
                    this.Presenter.DeleteModel();
                    break;
            }

            // Returns whatever conflict the presenter is on after the manipulation.
            result.NewConflict = this.Presenter.GetCurrentConflict();
            return request.Response(result);
        }

        [ViewRoute("migration/reapplyAnnotation", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ReapplyAnnotation(Request<ReapplyAnnotation> request)
        {
            ReapplyAnnotationR result = new ReapplyAnnotationR();
            ReapplyAnnotation data = request.Data;
            // Looked up before validation so that the doc ids and word counts can be checked
            // against the new book.
            IBookClass newBook = ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration);

            // Both doc ids must exist in the new book, counts and offsets must be non-negative,
            // and neither word count may exceed its doc's last position. For example, with
            // AllLastDocPositions[FirstDocId] = 500, FirstWordCount 500 passes and 501 is
            // rejected.
            if(!newBook.MetaContent.EveryDoc.Contains(data.FirstDocId) || !newBook.MetaContent.EveryDoc.Contains(data.SecondDocId) ||
                data.FirstWordCount < 0 || data.SecondWordCount < 0 || data.FirstOffset < 0 || data.SecondOffset < 0 ||
                data.FirstWordCount < 0 || data.SecondWordCount < 0 || newBook.MetaContent.AllLastDocPositions[data.FirstDocId] < data.FirstWordCount
                || newBook.MetaContent.AllLastDocPositions[data.SecondDocId] < data.SecondWordCount)
            {
                // Returned before SetMigration, so invalid input leaves the migration untouched.
                Exception badReapplicationException = new Exception("The Annotation reapplication was invalid. The properties may have been invalid.");
                Log.Error(badReapplicationException);
                return request.ErrorResponse(badReapplicationException);
            }

            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo],
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom, Configuration),
                                    newBook);

            // Both ends of the range are given as doc id, word count and offset, in the order
            // first then second.
            this.Presenter.UpdateNewAnnotationRanges(data.FirstDocId, data.FirstWordCount, data.FirstOffset,
                                                        data.SecondDocId, data.SecondWordCount, data.SecondOffset);

            result.NewConflict = this.Presenter.GetCurrentConflict();
            return request.Response(result);
        }

        [ViewRoute("migration/reapplyFavourite", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ReapplyFavourite(Request<ReapplyFavourite> request)
        {
            ReapplyFavouriteR result = new ReapplyFavouriteR();
            ReapplyFavourite data = request.Data;
            IBookClass newBook = ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration);

            // DocId must exist in the new book, YDocHeight must be positive and YOffset
            // non-negative; for example, a height of 0 is rejected.
            if (!newBook.MetaContent.EveryDoc.Contains(data.DocId) || data.YDocHeight <= 0 || data.YOffset < 0)
            {
                Exception badReapplicationException = new Exception("The Favourite reapplication was invalid. The properties may have been invalid.");
                Log.Error(badReapplicationException);
                return request.ErrorResponse(badReapplicationException);
            }

            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo],
                                    ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom, Configuration),
                                    newBook);

            // Only reached after validation and re-binding; the updated conflict is returned next.
            this.Presenter.UpdateNewFavourite(data.YDocHeight, data.YOffset, data.DocId);

            result.NewConflict = this.Presenter.GetCurrentConflict();
            return request.Response(result);
        }

        [ViewRoute("migration/exitMigration", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ExitMigration(Request<ExitMigration> request)
        {
            ExitMigrationR result = new ExitMigrationR();
            ExitMigration data = request.Data;

            // Takes the same completion path as an ExecuteMigration that resolved everything
            // automatically.
            this.CompleteMigration(data.MigrationSet);
            return request.Response(result);
        }

        [ViewRoute("migration/decideForMe", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response DecideForMe(Request<DecideForMe> request)
        {
            DecideForMeR result = new DecideForMeR();
            DecideForMe data = request.Data;

            // Resolves everything left open but does not complete the migration; the entry stays
            // in CurrentMigrations.
            this.DecideForMe(data.MigrationSet);
            return request.Response(result);
        }

        [ViewRoute("migration/fetchPopup", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response FetchPopup(Request<FetchPopup> request)
        {
            FetchPopupR result = new FetchPopupR();
            FetchPopup data = request.Data;

            IBookClass olderBook = ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionFrom, Configuration);
            IBookClass newerBook = ReaderApplication.Current.BookPool.GetBook(data.MigrationSet.VersionTo, Configuration);

            // HeadId is checked only against the book that MigratingBook selects. A MigratingBook
            // value other than Older or Newer skips both checks.
            if (data.MigratingBook == MigratingBook.Older && !olderBook.MetaContent.EveryDoc.Contains(data.HeadId))
            {
                Exception badPopupException = new Exception("The head does not exist in the old book with Id " + data.HeadId);
                Log.Error(badPopupException);
                return request.ErrorResponse(badPopupException);
            }
            else if (data.MigratingBook == MigratingBook.Newer && !newerBook.MetaContent.EveryDoc.Contains(data.HeadId))
            {
                Exception badPopupException = new Exception("The head does not exist in the new book with Id " + data.HeadId);
                Log.Error(badPopupException);
                return request.ErrorResponse(badPopupException);
            }

            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[data.MigrationSet.VersionTo],
                                    olderBook,
                                    newerBook);

            // The presenter's popup is cast to ContentSegment. A segment with a nonzero SpineId is
            // replaced by null, so only segments with SpineId 0 reach the client.
            result.Popup = this.Presenter.FetchPopup(data.MigratingBook,data.HeadId) as ContentSegment;
            if(result.Popup.SpineId != 0)
            {
                result.Popup = null;
            }

            return request.Response(result);
        }

        /// <summary>
        /// Binds the stored migration and both books, then lets the presenter resolve every
        /// unresolved conflict.
        /// </summary>
        private void DecideForMe(IMigrationSet set)
        {
            this.Presenter.SetMigration(AuthorizedSession.CurrentMigrations[set.VersionTo],
                            ReaderApplication.Current.BookPool.GetBook(set.VersionFrom, Configuration),
                            ReaderApplication.Current.BookPool.GetBook(set.VersionTo, Configuration));
            this.Presenter.ResolveAllUnresolved();
        }

        private void CompleteMigration(IMigrationSet set)
        {
            // A second completion for the same VersionTo only logs a warning and returns, because
            // the first one removed the entry.
            if (!AuthorizedSession.CurrentMigrations.ContainsKey(set.VersionTo))
            {
                Log.WarnFormat("Migration no longer in collection. May have been cancelled twice. From {0} To {1}", set.VersionFrom, set.VersionTo);
                return;
            }
            Log.InfoFormat("Completing migration with From {0} and To {1}", set.VersionFrom, set.VersionTo);
            this.Presenter.SetMigration( AuthorizedSession.CurrentMigrations[set.VersionTo],
                                    ReaderApplication.Current.BookPool.GetBook(set.VersionFrom, Configuration),
                                    ReaderApplication.Current.BookPool.GetBook(set.VersionTo, Configuration));
            // Progress is saved while both books are still in the pool, before the steps that
            // remove them.
            this.Presenter.FinishAndSaveProgress();
            // Resyncs the new version's user content; the identifiers PrepareVersion returns are
            // not used here.
            if (ReaderApplication.Current.BookPool.GetBook(set.VersionTo, Configuration) != null)
            {
                PrepareVersion(set.VersionTo);
            }

            //Remove the old book from pool.
            ReaderApplication.Current.BookPool.RemoveBook(set.VersionFrom, this.Configuration, true);
            //Remove the new book from pool.
            ReaderApplication.Current.BookPool.RemoveBook(set.VersionTo, this.Configuration, true);
            // Removed only after both books have left the pool; DeleteMigrationSet then deletes
            // the stored set.
            AuthorizedSession.CurrentMigrations.Remove(set.VersionTo);
            this.Presenter.DeleteMigrationSet(set);
        }

        /// <summary>
        /// Syncs a version's user content and returns the presenter's identifiers for that version.
        /// It builds its own sync manager and a LibraryPresenter over the library path. It then
        /// reads the partial download state and runs StartUcSync through a socket created for this
        /// purpose. AddBook is evaluated as an argument, so it uses derived.VersionId as it was
        /// before StartUcSync runs.
        /// </summary>
        private HashSet<Guid> PrepareVersion(int version)
        {
            var syncManager = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Swift, Guid.Parse(AuthorizedSession.User.SessionUID));
            LibraryPresenter libPresenter = new LibraryPresenter(this.Configuration, syncManager, App.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath), Log);

            // Created on the authorized session; StartUcSync gets both the socket and its progress
            // object.
            Socket mockSocket = AuthorizedSession.CreateSocket("MockUCSync");

            IDownloadStateInfoLocal derived = libPresenter.GetPartialDownload(version);
            // Only way to sync this is through streaming given we can't attach to another session, change message = false
            libPresenter.StartUcSync(ref derived,
                                    mockSocket.GetProgress(),
                                    ReaderApplication.Current.BookPool.AddBook(derived.VersionId, this.Configuration),
                                    AuthorizedSession.User,
                                    mockSocket,
                                    App.Reachability.InternetConnectionStatus(),
                                    App.AppBranding.StorageFolder);

            // Read after the sync above; ExecuteMigration passes these sets to ActiveMigration as
            // the older or newer identifiers.
            return this.Presenter.GetUcIdentifiers(version);
        }
    }
}
