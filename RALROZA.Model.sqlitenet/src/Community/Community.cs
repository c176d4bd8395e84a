/*
 * Stores a content reader's community forms in one SQLite connection and indexes their text for
 * search. Construction runs Load, which creates any missing tables, seeds the term-id counter from
 * the highest stored UserTerm id and reads each submission's last term position, so every later
 * call depends on that state. Saving downloaded submissions replaces rows by guid and then runs
 * SetMetaSubmission, which tokenizes each submission, hands out new term ids from the shared
 * counter and in-memory term map, and writes term rows, MetaSubmission rows and refreshed
 * positions. Failed uploads wait in queue tables until purged. Settings live in CommunityConfig
 * rows keyed by key and optional version, and shared notes are replaced note by note and read back
 * per version or per document.
 */
using Common.Communication;
using Interfaces.Model.Community;
using Model;
using Model.Community;
using RALROZA.Common;
using RALROZA.Indexer.Implementation;
using RALROZA.Indexer.Interfaces;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet;
using RALROZA.Model.sqlitenet.Community;
using RALROZA.Model.sqlitenet.ComPipeline;
using RALROZA.Model.sqlitenet.UserContent;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace RALROZA.Model.sqlitenet.Community
{
    /// <summary>
    /// Provide functions and properties for navigating SQLite database representing a community signed form.
    /// </summary>
    public class Community : ICommunity, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// The one connection every method uses. Dispose sets it to null, while Close closes it and
        /// leaves the reference in place.
        /// </summary>
        private SQLiteConnection db;
        private IMetaContent metaContent;
        private IContent content;
        private ILogManager _logger;
        /// <summary>
        /// Static, so it holds the first instance constructed in the process; later instances never
        /// replace it.
        /// </summary>
        private static Community SelfReference;
        /// <summary>
        /// Backing store for the map from term text to term id. It stays null until the fullList
        /// property is first read.
        /// </summary>
        private ConcurrentDictionary<string, int> _fullList;
        /// <summary>
        /// Highest term id handed out so far. Load seeds it from the largest stored UserTerm id, or
        /// 0 when the table is empty or the query fails. SetMetaSubmission raises it with
        /// Interlocked.Increment, so new ids continue from it: a stored maximum of 41 makes the
        /// first new id 42.
        /// </summary>
        private int lastUnsyncedUserTerm;
        #endregion

        #region Public Properties
        /// <summary>
        /// Maps a submission TableId to its count of SubmissionTerm rows. Load reads it and
        /// ClearLastPositions rebuilds it after indexing.
        /// </summary>
        public Dictionary<int, Int32> AllLastDocPositions { get; set; }

        public IConnection GetConnection()
        {
            // Cast with as, so the result is null when the connection does not implement
            // IConnection.
            return db as IConnection;
        }

        /// <summary>
        /// Rolls back any open transaction before closing, so uncommitted work is discarded rather
        /// than left pending.
        /// </summary>
        public void Close()
        {
            if (db != null)
            {
                if (db.IsInTransaction)
                {
                    db.Rollback();
                }
                db.Close();
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Opens the connection through SqliteHelper from the path and key, then runs the main
        /// constructor with it.
        /// </summary>
        public Community(string filePath, string key, IMetaContent metaContent, IContent content, ILogManager logger) : this(SqliteHelper.CreateConnection(filePath, key), metaContent, content, logger)
        {
           
        }

        RowSerializer SerializerTool = new RowSerializer();

        /// <summary>
        /// Rejects a null connection, then runs Load, which creates tables and may throw.
        /// SelfReference is assigned only after Load succeeds.
        /// </summary>
        public Community(SQLiteConnection db, IMetaContent metaContent, IContent content, ILogManager logger)
        {
            this.db = db;
            if (this.db == null)
            {
                throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");
            }
            _logger = logger;
            this.metaContent = metaContent;
            this.content = content;
            Load();
            if (SelfReference == null)
            {
                SelfReference = this;
            }
        }
        /// <summary>
        /// Reads the row with the largest Id; Load uses it to seed the term-id counter.
        /// </summary>
        const string LastUserTerm = "Select * from UserTerm where Id = (Select Max(Id) FROM UserTerm)";
        /// <summary>
        /// The placeholder takes the pattern built by SqliteHelper.SqliteTerminize, which
        /// string.Format places straight into the SQL text.
        /// </summary>
        const string SqliteQueryUserTerms = "SELECT * FROM UserTerm WHERE Value LIKE '{0}'";
        /// <summary>
        /// The placeholder takes a form type number. The query walks each term row to its
        /// submission and that submission's definition, and keeps the distinct term ids whose
        /// definition has that form type.
        /// </summary>
        public const string GetTermsforNoteTypeID = @"SELECT DISTINCT SubmissionTerm.TermId FROM SubmissionTerm JOIN UserFormSubmission ON UserFormSubmission.TableId = SubmissionTerm.HeadId JOIN UserFormDefinition ON UserFormSubmission.UserFormDefinitionId = UserFormDefinition.TableId WHERE UserFormDefinition.FormType = {0};";

        /// <summary>
        /// Unfiltered variant used when the form type is 0; it returns every distinct term id.
        /// </summary>
        public const string GetTermsforNoteTypeIDWild = @"SELECT DISTINCT SubmissionTerm.TermId FROM SubmissionTerm;";


        /// <summary>
        /// Dispose(false) skips the connection branch, so this finalizer releases nothing by
        /// itself.
        /// </summary>
        ~Community()
        {
            // Finalizer called only if user didn't call dispose.
            Dispose(false);
        }


        /// <summary>
        /// On first use, loads every UserTerm into a map from text to id; when two rows share the
        /// same text, the first one read keeps its id. Later reads return the same map, which
        /// SetMetaSubmission extends as it assigns new ids, so a term is looked up in the database
        /// only once per instance.
        /// </summary>
        private ConcurrentDictionary<string, int> fullList
        {
            get
            {
                if (_fullList == null)
                {
                    lock (db)
                    {
                        if (_fullList == null)
                        {
                            var loaded = new ConcurrentDictionary<string, int>();
                            db.Table<UserTerm>().ToList().ForEach(X =>
                            {
                                if (!loaded.ContainsKey(X.Value))
                                {
                                    loaded.TryAdd(X.Value, X.Id);
                                }
                            });
                            _fullList = loaded;
                        }
                    }
                }
                return _fullList;
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Read-only view of the counter; after an indexing run it equals the last id assigned.
        /// </summary>
        public int LastUnsyncedUserTerm { get => lastUnsyncedUserTerm; }

        /// <summary>
        /// Changes the meta content for a form.
        /// </summary>
        /// <param name="metaContent"></param>
        public void SetMetaContent(IMetaContent metaContent)
        {
            this.metaContent = metaContent;
        }

        /// <summary>
        /// CreateTable creates each table when it is absent and leaves existing rows in place, so
        /// Load is safe on an existing file. Any exception is logged and rethrown, so the
        /// constructor fails.
        /// </summary>
        private void Load()
        {
            try
            {
                db.CreateTable<UserFormDefinition>();
                db.CreateTable<UserFormSubmission>();
                db.CreateTable<UserFormSubmissionAttachment>(); 
                
                db.CreateTable<CommunityConfig>();
                db.CreateTable<UnuploadedAttachment>();
                db.CreateTable<UnuploadedSubmission>();
                db.CreateTable<SubmissionAttachmentPair>();
                db.CreateTable<SubmissionDefinitionPair>();
                db.CreateTable<UserFormSubmissionAttachment>();
                db.CreateTable<SubmissionInitialAttachmentFetchManifest>();
                
                db.CreateTable<UserTerm>();
                db.CreateTable<MetaSubmission>();
                db.CreateTable<global::Model.Community.SubmissionTerm>();
                db.CreateTable<LastPositionForDoc>();
                db.CreateTable<GlobalNote>();
                db.CreateTable<GlobalNoteRange>();
                
                try
                {
                    // A failure here is caught on its own, so a bad term lookup sets the counter
                    // to 0 instead of failing Load.
                    var Last = db.Query<UserTerm>(LastUserTerm).FirstOrDefault();
                    lastUnsyncedUserTerm = Last == null ? 0 : Last.Id;
                }
                catch (Exception)
                {
                    lastUnsyncedUserTerm = 0;
                }

                
                // HeadId keys the dictionary, so two rows for the same submission would make
                // ToDictionary throw.
                AllLastDocPositions = db.Table<LastPositionForDoc>().ToDictionary(X => X.HeadId, X => X.LastPosition);
                // Stored submissions with no position rows get their position counts rebuilt.
                if (AllLastDocPositions.Count == 0 && db.Table<UserFormSubmission>().Any())
                {
                    ClearLastPositions();
                }
            }
            catch(Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error("Failed to create Community: " + ex.Message);
                }
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path touches the connection. It rolls back, disposes and nulls it, so
        /// a second Dispose does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (db != null)
                {
                    if (db.IsInTransaction)
                    {
                        db.Rollback();
                    }
                    db.Dispose();
                    db = null;
                }
            }
        }
        #endregion



        /// <summary>
        /// For each queue row, loads the submission by guid and records its definition, the given
        /// titleRef and, when present, its version. db.Get throws InvalidOperationException when
        /// the submission no longer exists; that row is only logged, so the result holds just the
        /// submissions still found. Every submission is paired with the same titleRef that was
        /// passed in.
        /// </summary>
        public IEnumerable<IUserFormSubmission> GetUnuploadedSubmissions(out Dictionary<Guid, List<Guid>> submissionToTitles, out Dictionary<Guid, Guid> userFormDefinitionRef, out Dictionary<Guid, Guid> submissionToVersionRef, Guid titleRef)
        {
            var command = $"SELECT * FROM {nameof(UnuploadedSubmission)}";

            var unuploadedSubmissions = new SQLiteCommand(db) { CommandText = command }.ExecuteQuery<UnuploadedSubmission>();
            var toReturn = new List<IUserFormSubmission>();
            userFormDefinitionRef = new Dictionary<Guid, Guid>();
            submissionToVersionRef = new Dictionary<Guid, Guid>();
            submissionToTitles = new Dictionary<Guid, List<Guid>>();
            foreach (var unuploaded in unuploadedSubmissions)
            {
                try
                {
                    var submission = db.Get<UserFormSubmission>(x => x.TableGuid == unuploaded.SubmissionRef);
                    toReturn.Add(submission);
                    userFormDefinitionRef.Add(unuploaded.SubmissionRef, unuploaded.SubmissionDefinitionRef);
                    if (!submissionToTitles.ContainsKey(unuploaded.SubmissionRef))
                    {
                        submissionToTitles.Add(unuploaded.SubmissionRef, new List<Guid>());
                    }
                    submissionToTitles[unuploaded.SubmissionRef].Add(titleRef);
                    if (unuploaded.SubmissionVersionRef.HasValue)
                    {
                        submissionToVersionRef.Add(unuploaded.SubmissionRef, unuploaded.SubmissionVersionRef.Value);
                    }
                }
                catch (InvalidOperationException e)
                {
                    _logger.WarnFormat("Could not find submission associated to ref {0}. May have been uploaded but the key wasn't deleted. Message for posterity: {1}", unuploaded.SubmissionRef, e.Message);
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("An error occurred while fetching unuploaded submissions. Attempted GUID was {0}. Error message was: {1}. Stack was: \n {2}", unuploaded.SubmissionRef, ex.Message, ex.StackTrace);
                }
            }
            return toReturn;
        }

        public void SaveFailedSubmission(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormDefinitionRef, Guid versionRef)
        {
            var userFormSubmission = sub as UserFormSubmission;
            // Setting the state before Insert stores the submission already marked Failed.
            userFormSubmission.SubmissionState = (short)SubmissionState.Failed;
            var unuploaded = new
                    UnuploadedSubmission
            {
                SubmissionRef = sub.TableGuid,
                SubmissionDefinitionRef = userFormDefinitionRef,
                SubmissionVersionRef = versionRef
            };
            // The submission row is written first, then the queue row that links it to its
            // definition and version, and then its attachments are queued the same way.
            db.Insert(userFormSubmission);
            db.Insert(unuploaded);
            SaveFailedAttachments(sub, attachments);
        }

        /// <summary>
        /// Each attachment is inserted along with a queue row that links its guid to the
        /// submission's guid.
        /// </summary>
        public void SaveFailedAttachments(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                var userFormAttachment = attachment as UserFormSubmissionAttachment;
                var unuploadedAttach = new
                        UnuploadedAttachment
                {
                    SubmissionRef = sub.TableGuid,
                    AttachmentRef = attachment.TableGuid
                };
                db.Insert(userFormAttachment);
                db.Insert(unuploadedAttach);
            }
        }

        /// <summary>
        /// Deletes only the attachment queue rows for that submission; the attachment rows stay.
        /// The guid is bound as a parameter in its string form.
        /// </summary>
        public void PurgeUnuploadedAttachments(Guid userFormSubmissionRef)
        {
            var command = $"DELETE FROM {nameof(UnuploadedAttachment)} WHERE [{nameof(UnuploadedAttachment.SubmissionRef)}] = @subRef";
            var requery = new SQLiteCommand(db)
            { CommandText = command };
            requery.Bind("@subRef", userFormSubmissionRef.ToString());
            requery.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties the whole submission queue, whatever the submission; the submission rows
        /// themselves stay.
        /// </summary>
        public void PurgeUnuploadedSubmissions()
        {
            var command = $"DELETE FROM {nameof(UnuploadedSubmission)}";
            new SQLiteCommand(db) { CommandText = command }.ExecuteNonQuery();
        }

        /// <summary>
        /// Groups queued attachments by submission guid. A queue row whose attachment is gone is
        /// logged and left out. A failure of the outer query is logged and rethrown.
        /// </summary>
        public Dictionary<Guid, List<IUserFormSubmissionAttachment>> GetUnuploadedAttachments()
        {
            var toReturn = new Dictionary<Guid, List<IUserFormSubmissionAttachment>>();
            try
            {
                var commandString = $"SELECT * FROM {nameof(UnuploadedAttachment)}";
                var command = new SQLiteCommand(db)
                { CommandText = commandString };
                var queryResult = command.ExecuteQuery<UnuploadedAttachment>();
                foreach (var unuploaded in queryResult)
                {
                    try
                    {
                        if (!toReturn.ContainsKey(unuploaded.SubmissionRef))
                        {
                            toReturn.Add(unuploaded.SubmissionRef, new List<IUserFormSubmissionAttachment>());
                        }
                        toReturn[unuploaded.SubmissionRef].Add(db.Get<UserFormSubmissionAttachment>(x => x.TableGuid == unuploaded.AttachmentRef));
                    }
                    catch (InvalidOperationException e)
                    {
                        _logger.WarnFormat("Could not find submission attachment associated to ref {0}. May have been uploaded but the key wasn't deleted. Message for posterity: {1}", unuploaded.AttachmentRef, e.Message);
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorFormat("An error occurred while fetching unuploaded attachments. Attempted GUID was {0}. Error message was: {1}. Stack was: \n {2}", unuploaded.AttachmentRef, ex.Message, ex.StackTrace);
                    }
                }

                return toReturn;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("An error occurred while  fetching unuploaded attachment. Error message was: {0}. Stack was: \n {1}", ex.Message, ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Makes sure a LastSync row exists, inserting DateTime.MinValue in round-trip format when
        /// it is absent, then parses the stored value. On the first call the result is therefore
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetLastCommunitySync()
        {
            DateTime toReturn = DateTime.MinValue;
            try
            {
                if (db.Table<CommunityConfig>().All(x => x.Key != CommunityConfigKey.LastSync))
                {
                    db.Insert(new CommunityConfig
                    {
                        Value = DateTime.MinValue.ToString("o"),
                        Key = CommunityConfigKey.LastSync
                    });
                }
                // AssumeUniversal treats a value without an offset as UTC, and ToUniversalTime
                // returns it with UTC kind.
                toReturn = DateTime.Parse(db.Get<CommunityConfig>(x => x.Key == CommunityConfigKey.LastSync).Value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
            }
            catch (InvalidOperationException e)
            {
                db.Insert(new CommunityConfig
                {
                    Value = DateTime.MinValue.ToString("o"),
                    Key = CommunityConfigKey.LastSync
                });
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("An error occurred trying to get last sync time for title");
                _logger.Error("Error", ex);
                throw;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the row whose key and version both match, or falls back to a version-less row.
        /// When nothing matches, it inserts and returns a new row holding defaultValue, so the
        /// default is stored on first read. Errors are logged and rethrown.
        /// </summary>
        public ICommunityConfig GetCommunityConfig(CommunityConfigKey key, string defaultValue, int? versionId)
        {
            try
            {
                
                // Loads the whole table once so the existence checks run in memory; Get then reads
                // the matching row again from the database.
                var full = db.Table<CommunityConfig>().ToList();
                if (full.Any(x => x.Key == key && x.VersionId == versionId))
                {
                    return db.Get<CommunityConfig>(x => x.Key == key && x.VersionId == versionId);
                }
                //if provided versionId is not any found in local table, but there exists config that has no verisonId
                else if (full.Any(x => x.Key == key && x.VersionId == null))
                {
                    return db.Get<CommunityConfig>(x => x.Key == key && x.VersionId == null);
                }
                var config = new CommunityConfig { Value = defaultValue, Key = key, VersionId = versionId };
                db.Insert(config);
                return config;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("An error occurred trying to get Community Config Key");
                _logger.Error("Error", ex);
                throw;
            }

        }

        /// <summary>
        /// Uses the same lookup order as GetCommunityConfig. A found row gets the new value and has
        /// its version set to versionId; otherwise a new row with the replacement is inserted.
        /// </summary>
        public void ReplaceCommunityConfig(CommunityConfigKey key, string replacement, int? versionId)
        {
            try
            {
                var full = db.Table<CommunityConfig>().ToList();
                CommunityConfig toUpdate;
                if (full.Any(x => x.Key == key && x.VersionId == versionId))
                {
                    toUpdate = db.Get<CommunityConfig>(x => x.Key == key && x.VersionId == versionId);
                }
                else if (full.Any(x => x.Key == key && x.VersionId == null))
                {
                    toUpdate = db.Get<CommunityConfig>(x => x.Key == key && x.VersionId == null);                 
                }
                else
                {
                    var config = new CommunityConfig { Value = replacement, Key = key, VersionId = versionId };
                    db.Insert(config);
                    return;
                }
                toUpdate.Value = replacement;
                toUpdate.VersionId = versionId;
                db.Update(toUpdate);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("An error occurred trying to update Community Config Key");
                _logger.Error("Error", ex);
                throw;
            }

        }

        /// <summary>
        /// Compares the ids of stored submissions with the ids that have MetaSubmission rows and
        /// indexes only the difference. For example, submissions {1,2,3} with meta rows {1,3} index
        /// only submission 2. Returns without reporting progress when nothing is missing.
        /// </summary>
        public async Task MetaSubmissionIntegrityCheck(IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress)
        {
            var metaSubs = new HashSet<int>(db.Table<MetaSubmission>().Select(x => x.SubmissionId));
            var userFormSubs = new HashSet<int>(db.Table<UserFormSubmission>().Select(x => (int)x.TableId).ToArray());
            var missingItems = new HashSet<int>(userFormSubs.Except(metaSubs));

            var toUpdate = db.Table<UserFormSubmission>().Where(x => missingItems.Contains((int)x.TableId)).ToList();
            if (!toUpdate.Any())
            {
                return;
            }
            // Progress is set to 80 before indexing; SetMetaSubmission then reports values from 30
            // to 60 and ends at 60.
            download.RowCTR = 80;
            progress?.Report(download);
            await SetMetaSubmission(toUpdate,download, progress);
        }

        /// <summary>
        /// Replaces each concrete submission, definition and pair by deleting stored rows with the
        /// same guid, plus the deleted submission's MetaSubmission row, and inserting the new ones.
        /// Submissions and definitions of other classes are skipped. The saved submissions are then
        /// indexed, and an integrity check indexes any other submission still lacking a
        /// MetaSubmission row.
        /// </summary>
        public async Task SaveSubmissions(IEnumerable<IUserFormSubmission> respSubmissions, IEnumerable<IUserFormDefinition> definitions, List<ISubmissionDefinitionPair> submissionDefinitionPairs, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress)
        {
            var tosave = new List<UserFormSubmission>();


            foreach (var submission in respSubmissions)
            {
                if (submission is UserFormSubmission concSub)
                {
                    tosave.Add(concSub);
                    var exist = db.Find<UserFormSubmission>(x => x.TableGuid == concSub.TableGuid);
                    if (exist != null)
                    {
                        // The old row's TableId is used to find and delete its MetaSubmission row,
                        // so the stale index row does not survive the replacement.
                        db.Delete(exist);
                        DeleteMetaSubmission(exist);
                        db.Execute("DELETE FROM SubmissionTerm WHERE HeadId = ?", exist.TableId);
                    }
                }
            }
            var tosaveDef = new List<UserFormDefinition>();

            foreach (var definition in definitions)
            {
                if (definition is UserFormDefinition concDef)
                {
                    tosaveDef.Add(concDef);
                    var exist = db.Find<UserFormDefinition>(x => x.TableGuid == concDef.TableGuid);
                    if (exist != null)
                    {
                        db.Delete(exist);
                    }
                }
            }

            var associations = new List<SubmissionDefinitionPair>();
            foreach (var submissionDefinitionPair in submissionDefinitionPairs)
            {
                // A pair matches on both submission and definition guids, so it is replaced only
                // when the same link already exists.
                var exist = db.Find<SubmissionDefinitionPair>(x => x.UserFormSubmissionRef == submissionDefinitionPair.UserFormSubmissionRef && x.UserFormsDefinitionRef ==submissionDefinitionPair.UserFormsDefinitionRef);
                if (exist != null)
                {
                    db.Delete(exist);
                }
                associations.Add(submissionDefinitionPair as SubmissionDefinitionPair);
            }
            
            
            
            
            // InsertAll with true runs each batch in one transaction. Progress rises by 3, 10 and
            // 10 across the three batches.
            db.InsertAll(associations, true);
            
            download.RowCTR += 3;
            progress?.Report(download);

            db.InsertAll(tosave, true);

            download.RowCTR += 10;
            progress?.Report(download);

            db.InsertAll(tosaveDef, true);
            download.RowCTR += 10;
            progress?.Report(download);

            HashSet<Guid> guids = new HashSet<Guid>(tosave.Select(x => x.TableGuid));
            //do a meta submission set
            await SetMetaSubmission(db.Table<UserFormSubmission>().Where(x => guids.Contains(x.TableGuid)),download, progress);
            await MetaSubmissionIntegrityCheck(download, progress);

        }

        /// <summary>
        /// Links each concrete attachment to the submission unless that pair already exists, and
        /// replaces any stored attachment with the same guid. Attachments of other classes are
        /// skipped.
        /// </summary>
        public void SaveAttachments(IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormSubmissionRef)
        {
            var tosaveAttach = new List<UserFormSubmissionAttachment>();
            var tosaveSubmissionAttachAssoc = new List<SubmissionAttachmentPair>();

            foreach (var attachment in attachments)
            {
                if (attachment is UserFormSubmissionAttachment concAtt)
                {
                    var association = db.Find<SubmissionAttachmentPair>(x => x.AttachmentRef == concAtt.TableGuid && x.UserFormSubmissionRef == userFormSubmissionRef);
                    if (association == null)
                    {
                        tosaveSubmissionAttachAssoc.Add(new SubmissionAttachmentPair { AttachmentRef = concAtt.TableGuid, UserFormSubmissionRef = userFormSubmissionRef });
                    }
                    tosaveAttach.Add(concAtt);
                    var exist = db.Find<UserFormSubmissionAttachment>(x => x.TableGuid == concAtt.TableGuid);
                    if (exist != null)
                    {
                        db.Delete(exist);
                    }
                }
            }

            db.InsertAll(tosaveAttach, true);
            db.InsertAll(tosaveSubmissionAttachAssoc, true);
        }

        /// <summary>
        /// Row shape for the two columns that GetAttachmentNames selects.
        /// </summary>
        private struct AttachmentInfo
        {
            public Guid TableGuid;
            public string Name;
        }

        /// <summary>
        /// Reads the guid and name of every attachment, then the attachment guids paired with the
        /// submission, and keeps only the names whose guid is in that set. A submission with no
        /// pairs gives an empty dictionary.
        /// </summary>
        public Dictionary<Guid, string> GetAttachmentNames(Guid submissionRef)
        {
            var commandString = $"SELECT {nameof(UserFormSubmissionAttachment)}.[{nameof(UserFormSubmissionAttachment.TableGuid)}], {nameof(UserFormSubmissionAttachment)}.[{nameof(UserFormSubmissionAttachment.Name)}] FROM {nameof(UserFormSubmissionAttachment)}";
            var command = new SQLiteCommand(db);
            command.CommandText = commandString;
            var allResults = command.ExecuteQuery<AttachmentInfo>();

            commandString = $"SELECT * FROM {nameof(SubmissionAttachmentPair)} WHERE [{nameof(SubmissionAttachmentPair.UserFormSubmissionRef)}] = @subRef";
            command = new SQLiteCommand(db);
            command.Bind("@subRef", submissionRef.ToString());
            command.CommandText = commandString;

            var allAssoc = new HashSet<Guid>(command.ExecuteQuery<SubmissionAttachmentPair>().Select(x => x.AttachmentRef));

            Dictionary<Guid, string> toReturn = new Dictionary<Guid, string>();

            foreach (var current in allResults.Where(x => allAssoc.Contains(x.TableGuid)))
            {
                toReturn.Add(current.TableGuid, current.Name);
            }
            return toReturn;
        }

        /// <summary>
        /// Matches on key alone, whatever the version. Get throws InvalidOperationException when no
        /// row has the key, and the catch then inserts a new row with no version.
        /// </summary>
        public void UpdateCommunityConfig(CommunityConfigKey key, string value)
        {
            try
            {
                var config = db.Get<CommunityConfig>(x => x.Key == key);
                config.Value = value;
                db.Update(config);
            }
            catch (InvalidOperationException e)
            {
                var config = new CommunityConfig { Value = value, Key = key };
                db.Insert(config);
            }
        }

        /// <summary>
        /// Builds a map from submission to definition out of all pairs; when a submission has
        /// several pairs, the last one read wins. Submissions without a pair are left out, and a
        /// pair naming a missing definition makes First throw.
        /// </summary>
        public IEnumerable<IUserFormSubmissionViewModel> GetAllSubmissions()
        {
            var submissions = db.Table<UserFormSubmission>().ToList();
            var definitions = db.Table<UserFormDefinition>().ToList();
            var associations = db.Table<SubmissionDefinitionPair>().ToList();
            var submissionDefinitionPairs = db.Table<SubmissionDefinitionPair>().ToList();
            var joinedAssociations = new Dictionary<Guid, Guid>();
            foreach (var pair in submissionDefinitionPairs)
            {
                if (joinedAssociations.ContainsKey(pair.UserFormSubmissionRef))
                {
                    joinedAssociations[pair.UserFormSubmissionRef] = pair.UserFormsDefinitionRef;
                }
                else
                {
                    joinedAssociations.Add(pair.UserFormSubmissionRef, pair.UserFormsDefinitionRef);
                }
            }

            var toReturn = new List<UserFormSubmissionViewModel>();
            foreach (var submission in submissions)
            {
                Guid defGuid;
                if (joinedAssociations.TryGetValue(submission.TableGuid, out defGuid))
                {
                    var joinedDef = definitions.First(x => defGuid == x.TableGuid);
                    toReturn.Add(new UserFormSubmissionViewModel { Definition = joinedDef, Submission = submission });
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Finds the submission by primary key, then its first pair and that pair's definition.
        /// First throws InvalidOperationException when either of them is absent.
        /// </summary>
        public IUserFormSubmissionViewModel GetUserFormSubmission(Int64 id)
        {
            var sub = db.Find<UserFormSubmission>(id);
            var pair = db.Table<SubmissionDefinitionPair>().First(x => x.UserFormSubmissionRef == sub.TableGuid);
            var def = db.Table<UserFormDefinition>().First(x => x.TableGuid == pair.UserFormsDefinitionRef);
            return new UserFormSubmissionViewModel { Definition = def, Submission = sub };
        }

        /// <summary>
        /// Loads the attachments linked to the submission and unwraps their data. The loop reads
        /// the bytes as UTF-8 base64 text and decodes them again and again until decoding throws,
        /// keeping the last good bytes. Data encoded twice is decoded twice, and the third attempt
        /// on the raw bytes fails and stops the loop.
        /// </summary>
        public IEnumerable<IUserFormSubmissionAttachment> GetAttachments(Guid userFormSubmissionRef)
        {
            var associations = db.Table<SubmissionAttachmentPair>().ToList().Where(x => x.UserFormSubmissionRef == userFormSubmissionRef);
            List<UserFormSubmissionAttachment> toReturn = new List<UserFormSubmissionAttachment>();
            foreach (var assoc in associations)
            {
                var current = db.Find<UserFormSubmissionAttachment>(x => x.TableGuid == assoc.AttachmentRef);
                if (current != null)
                {
                    var data = current.AttachmentData;
                    while (true)
                    {
                        try
                        {
                            data = Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(data));
                        }
                        catch
                        {
                            break;
                        }
                    }
                    
                    current.AttachmentData = data;
                    toReturn.Add(current);
                }
              
            }
            return toReturn;
        }

        /// <summary>
        /// For each rejected guid that is still stored, deletes its attachments together with their
        /// pair rows, then the submission and its MetaSubmission row. A pair whose attachment row
        /// is already gone is left in place.
        /// </summary>
        public void RemoveRejects(IEnumerable<IUserFormSubmission> respRejections)
        {
            //First remove rejected submissions
            foreach (var reject in respRejections)
            {
                var exist = db.Find<UserFormSubmission>(x => x.TableGuid == reject.TableGuid);
                if (exist != null)
                {
                    foreach (var assoc in db.Table<SubmissionAttachmentPair>().ToList().Where(x => x.UserFormSubmissionRef == exist.TableGuid))
                    {
                        var attach = db.Find<UserFormSubmissionAttachment>(x => x.TableGuid == assoc.AttachmentRef);
                        if (attach != null)
                        {
                            db.Delete(attach);
                            db.Delete(assoc);
                        }

                    }
                    db.Delete(exist);
                    DeleteMetaSubmission(exist);
                    db.Execute("DELETE FROM SubmissionTerm WHERE HeadId = ?", exist.TableId);
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException when no attachment has the guid, otherwise applies the
        /// same repeated base64 unwrapping as GetAttachments.
        /// </summary>
        public IUserFormSubmissionAttachment GetAttachment(Guid attachmentRef)
        {
           var attach = db.Find<UserFormSubmissionAttachment>(x => x.TableGuid == attachmentRef);
            if (attach == null)
            {
                throw new NullReferenceException(string.Format("Attachment with ref : {0} not found.", attachmentRef.ToString()));
            }
            var data = attach.AttachmentData;
            while(true) { 
                try
                {
                    data = Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(data));
                    }
                    catch
                { 
                    break; 
                }
            }
            attach.AttachmentData = data;
            return attach;
        }

        /// <summary>
        /// Gets the active UserFormDefinition from a community's database. 
        /// </summary>
        /// <returns>
        /// Null if no UserFormDefinition is marked as active in the database.
        /// </returns>
        public IUserFormDefinition GetActiveUserFormDefinition(int formType)
        {
            // The Any check returns null when no definition is active; Single throws when more
            // than one active definition has the form type.
            return db.Table<UserFormDefinition>().Any(
                def => def.FormType == formType && def.IsActive)
                ? db.Table<UserFormDefinition>().Single(
                def => def.FormType == formType && def.IsActive)
                : null;
        }

        /// <summary>
        /// True once any submission has been recorded in the manifest.
        /// </summary>
        public bool IsAnyFirstAttachmentDownloadDoneForTitle()
        {
            return db.Table<SubmissionInitialAttachmentFetchManifest>().Any();
        }

        public bool IsFirstAttachmentDownloadDone(Guid submissionRef)
        {
            return db.Find<SubmissionInitialAttachmentFetchManifest>(x => x.SubmissionRef == submissionRef) != null;
        }

        public void AddFirstAttachmentDownloadDone(Guid submissionRef)
        {
            // Checking first keeps this method from adding a second manifest row for the same
            // submission.
            if (!IsFirstAttachmentDownloadDone(submissionRef))
            {
                db.Insert(new SubmissionInitialAttachmentFetchManifest
                {
                    SubmissionRef = submissionRef
                });
            }
        }

        /// <summary>
        /// Runs the LIKE query built from the tokens and returns the matching terms as id/value
        /// pairs.
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveCommunityTermTermList(List<IQueryToken> term)
        {
            const string template = SqliteQueryUserTerms;
            var terms = SqliteHelper.SqliteTerminize(term);
            var final = string.Format(template, terms);
            return db.Query<UserTerm>(final).OfType<IIntValuePair>();
        }

        /// <summary>
        /// Uses only the first token. A numeric token is taken as a term id and returned with its
        /// text, so "17" gives one pair with Id 17 and Value "17"; any other token gives an empty
        /// result. An empty list throws on term[0].
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveSubmissionTermList(IList<IQueryToken> term)
        {
            var toReturn = new List<IIntValuePair>();
            if (!int.TryParse(term[0].Token, out var result))
            {
                return toReturn;
            }
            
            toReturn.Add(new UserTerm
            {
                Id = result,
                Value = term[0].Token.ToString()
            });
            
            return toReturn;
        }

        /// <summary>
        /// Row shape for the single TermId column of the term-id queries.
        /// </summary>
        private class TermIdRef
        {
            public int TermId { get; set; }
        }

        /// <summary>
        /// A submission type of 0 selects all distinct term ids; any other value is formatted into
        /// the form-type query.
        /// </summary>
        public HashSet<int> GetTermsForSubmission(int submissionType)
        {
            var sb = new StringBuilder();
            if (submissionType == 0)
            {
                sb.AppendFormat(GetTermsforNoteTypeIDWild);
            }
            else
            {
                sb.AppendFormat(GetTermsforNoteTypeID, submissionType);
            }
            return new HashSet<int>(db.Query<TermIdRef>(sb.ToString()).Select(x => x.TermId));
        }

        /// <summary>
        /// The placeholder takes a document id. The query selects the ids of notes that have a
        /// range on that document.
        /// </summary>
        const string GetGlobalNotesForDoc = "SELECT GlobalNote.TableId FROM GlobalNote JOIN GlobalNoteRange ON GlobalNoteRange.GlobalNoteId = GlobalNote.TableId WHERE GlobalNoteRange.DocumentId = '{0}'";

        /// <summary>
        /// When a guid is given, clears the read-receipt flag on that submission if it is set, then
        /// returns the first submission still flagged, together with its definition. Returns null
        /// when no submission is flagged or the flagged one has no pair; the definition is null
        /// when the paired definition is not stored.
        /// </summary>
        public IUserFormSubmissionViewModel GetNextCriticalUserFormSubmission(Guid userFormSubmissionRef)
        {
            UserFormDefinition currentUserFormDefinition;
            if (!userFormSubmissionRef.Equals(Guid.Empty))
            {
                var finish = db.Table<UserFormSubmission>().FirstOrDefault(sub =>
                    sub.TableGuid.Equals(userFormSubmissionRef) && sub.UserReadReceiptNeeded == true);
                if (finish != null)
                {
                    finish.UserReadReceiptNeeded = false;
                    db.Update(finish);
                }
            }
            var criticalSubmission =
                db.Table<UserFormSubmission>().FirstOrDefault(sub => sub.UserReadReceiptNeeded == true);

            if (criticalSubmission == null
                || !db.Table<SubmissionDefinitionPair>().Any()
                || db.Table<SubmissionDefinitionPair>().All(x => criticalSubmission.TableGuid != x.UserFormSubmissionRef))
            {
                return null;
            }

            var pair = db.Find<SubmissionDefinitionPair>(x =>
                criticalSubmission.TableGuid == x.UserFormSubmissionRef);

            currentUserFormDefinition = db.Table<UserFormDefinition>().ToList().FirstOrDefault(def => def.TableGuid == pair.UserFormsDefinitionRef);

            return criticalSubmission == null
                ? null
                : new UserFormSubmissionViewModel
                {
                    Submission = criticalSubmission,
                    Definition = currentUserFormDefinition
                };
        }

        /// <summary>
        /// Deletes the MetaSubmission row for the submission's TableId, and returns early when
        /// there is none.
        /// </summary>
        public void DeleteMetaSubmission(IUserFormSubmission submission)
        {
            var tally = new Dictionary<int, int>();
            var metaSub = db.Find<MetaSubmission>(x => x.SubmissionId == submission.TableId);
            if (metaSub == null)
            {
                return;
            }
            if (metaSub.Content != null)
            {
                foreach (var current in metaSub.Content)
                {
                    if (!tally.ContainsKey(current))
                    {
                        tally[current] = 0;
                    }
                    tally[current]--;
                }
            }
            db.Delete(metaSub);
        }

        /// <summary>
        /// Ten tasks share a bag of submissions and take from it until it is empty. For each
        /// submission they tokenize the text, give unseen terms new ids and insert one
        /// SubmissionTerm row per term position. New UserTerms and MetaSubmissions are gathered in
        /// bags and written in ten chunks after all tasks finish, and position counts are then
        /// rebuilt. An item that is not a UserFormSubmission throws ArgumentException inside its
        /// task, which surfaces from the await.
        /// </summary>
        public async Task SetMetaSubmission(IEnumerable<IUserFormSubmission> submissions, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress)
        {
            ConcurrentBag<UserTerm> results = new ConcurrentBag<UserTerm>();
            ConcurrentBag<MetaSubmission> metaResults = new ConcurrentBag<MetaSubmission>();
            int subcounter = 0;
            int CHUNKS = 10;
            int threads = 10;
            // Chunks split a count into nine equal parts plus a remainder; for example 23 items
            // gives chunksize 2 and finalchunksize 23 - 2*9 = 5.
            var chunksize = (int)Math.Floor((decimal)submissions.Count() / CHUNKS);
            var finalchunksize = submissions.Count() - (int)(Math.Floor((decimal)submissions.Count() / CHUNKS) * (CHUNKS - 1));
            var subtotal = submissions.Count();
            List<Task> runtasks = new List<Task>();
            ConcurrentBag<IUserFormSubmission> submissionBag = new ConcurrentBag<IUserFormSubmission>();
            foreach (var sub in submissions)
            {
                submissionBag.Add(sub);
            }
            // The submission count does not matter here; with fewer submissions than tasks, the
            // extra tasks find the bag empty and end.
            for (int i = 0; i < threads; i++)
            {
                runtasks.Add(Task.Run(() =>
                {
                    while (submissionBag.Any())
                    {
                        if (submissionBag.TryTake(out var current))
                        {
                            Interlocked.Increment(ref subcounter);

                            if (!(current is UserFormSubmission))
                            {
                                throw new ArgumentException("IAnnotation not generated by model, or null reference");
                            }
                            // A new indexer per submission keeps tokenizer state from being shared
                            // between tasks.
                            var indexer = new UserContentIndexer(new UserContentTokenizer());
                            indexer.Index(current.Submission);

                            var newMetaSubmission = new MetaSubmission();

                            // Content has one slot per term position, and each slot is filled with
                            // the id of the term at that position.
                            newMetaSubmission.Content = new int[indexer.Terms.Count];
                            newMetaSubmission.SubmissionId = (int)current.TableId;
                            // A missing SegmentId is stored as document id -1.
                            newMetaSubmission.DocumentId = (int)current.SegmentId.GetValueOrDefault(-1);
                            newMetaSubmission.UserFormDefinitionId = (int)current.UserFormDefinitionId;

                            ConcurrentBag<global::Model.Community.SubmissionTerm> InsertResults = new ConcurrentBag<global::Model.Community.SubmissionTerm>();
                            foreach (var current2 in indexer.ContentMeta.Keys)
                            {
                                // An unseen term takes the next id from the shared counter, goes
                                // into the map so later submissions reuse it, and is queued for
                                // insertion as a UserTerm.
                                int TTermId;
                                lock (fullList)
                                {
                                    if (!fullList.TryGetValue(current2, out TTermId))
                                    {
                                        UserTerm UT = new UserTerm();
                                        UT.Value = current2;
                                        UT.Id = Interlocked.Increment(ref lastUnsyncedUserTerm);
                                        TTermId = UT.Id;
                                        fullList.TryAdd(current2, TTermId);
                                        results.Add(UT);
                                    }
                                }
                                foreach (var index in indexer.ContentMeta[current2])
                                {
                                    newMetaSubmission.Content[index] = TTermId;
                                }
                                foreach (var Position in indexer.ContentMeta[current2])
                                {
                                    lock (InsertResults)
                                    {
                                        lock (fullList)
                                        {
                                            InsertResults.Add(new global::Model.Community.SubmissionTerm
                                            {
                                                HeadId = newMetaSubmission.SubmissionId,
                                                TermId = fullList[current2],
                                                Position = Position,
                                            });
                                        }
                                    }
                                }
                            }
                            // Tasks share one connection, so locking db makes the inserts of each
                            // submission's term rows run one after another.
                            lock (db)
                            {
                                InsertResults.OrderBy(x => x.Position);
                                db.InsertAll(InsertResults, true);
                            }
                            // Encode runs before the row is queued; GetAllSubmissionDocOccurrences
                            // calls Decode before reading Content.
                            newMetaSubmission.Encode();
                            metaResults.Add(newMetaSubmission);
                            if (download != null)
                            {
                                lock (download)
                                {
                                    // Maps indexing progress onto 30 to 40; for example, 5 of 20
                                    // submissions done gives floor(0.25 * 10) + 30 = 32.
                                    download.RowCTR = (int)Math.Floor((double)subcounter / (double)subtotal * 10.0) + 30;
                                    if (progress != null)
                                    {
                                        lock (progress)
                                        {
                                            progress?.Report(download);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }));
            }

            // The term and meta inserts below run only after every task has finished, so the bags
            // are complete.
            await Task.WhenAll(runtasks);
            chunksize = (int)Math.Floor((decimal)results.Count() / CHUNKS);
            finalchunksize = results.Count() - (int)(Math.Floor((decimal)results.Count() / CHUNKS) * (CHUNKS - 1));
            // The last chunk takes the remainder, so all items are written; for 23 terms, chunks 0
            // to 8 write 18 and chunk 9 skips 18 and writes 5. Progress moves from 41 to 50.
            for (int i = 0; i < CHUNKS; i++)
            {
                if (i == CHUNKS - 1)
                {
                    db.InsertAll(results.Skip(i * chunksize).Take(finalchunksize), true);
                }
                else
                {
                    db.InsertAll(results.Skip(i * chunksize).Take(chunksize), true);
                }

                if (download != null)
                {
                    download.RowCTR = 40 + i + 1;
                    progress?.Report(download);
                }
            }
            
            // The MetaSubmission rows are split the same way, with progress from 51 to 60.
            chunksize = (int)Math.Floor((decimal)metaResults.Count() / CHUNKS);
            finalchunksize = metaResults.Count() - (int)(Math.Floor((decimal)metaResults.Count() / CHUNKS) * (CHUNKS - 1));

            for (int i = 0; i < CHUNKS; i++)
            {
                if (i == CHUNKS - 1)
                {
                    db.InsertAll(metaResults.Skip(i * chunksize).Take(finalchunksize), true);
                }
                else
                {
                    db.InsertAll(metaResults.Skip(i * chunksize).Take(chunksize), true);
                }

                if (download != null)
                {
                    download.RowCTR = 50 + i + 1;
                    progress?.Report(download);
                }
            }
            // Position counts are rebuilt only when at least one submission was indexed.
            if (submissions.Any())
            {
                ClearLastPositions();
            }
            if (download != null)
            {
                download.RowCTR = 60;
                progress?.Report(download);
            }


        }

        /// <summary>
        /// Dropping and recreating the table empties it; one INSERT...SELECT then stores, for each
        /// submission, its count of SubmissionTerm rows, and the dictionary is reloaded. The LEFT
        /// JOIN keeps submissions with no terms, with a count of 0, so a submission with 12 term
        /// rows gets LastPosition 12.
        /// </summary>
        public void ClearLastPositions()
        {
            db.DropTable<LastPositionForDoc>();
            db.CreateTable<LastPositionForDoc>();
            db.Execute($@"INSERT INTO LastPositionForDoc (HeadId, LastPosition) SELECT UserFormSubmission.TableId, COUNT(SubmissionTerm.Id) FROM UserFormSubmission LEFT JOIN SubmissionTerm ON SubmissionTerm.HeadId = UserFormSubmission.TableId GROUP BY UserFormSubmission.TableId");
            AllLastDocPositions = db.Table<LastPositionForDoc>().ToDictionary(X => X.HeadId, X => X.LastPosition);
        }


        /// <summary>
        /// Maps each MetaSubmission to its document id; the third selected column is the constant
        /// 0.
        /// </summary>
        public IEnumerable<ISubmissionToDoc> ResolveDocSubmissionRelationships()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Select SubmissionId,DocumentId,0 FROM MetaSubmission;");
            return db.Query<global::Model.Community.SubmissionToDoc>(sb.ToString()).OfType<ISubmissionToDoc>();
        }

        /// <summary>
        /// Returns the term rows for the given ids, sorted by submission and then by position.
        /// Repeated ids count once because of the HashSet.
        /// </summary>
        public IEnumerable<ITermToDoc> GetAllSubmissionOccurrences(IEnumerable<int> TermIds)
        {
            var terms = new HashSet<int>(TermIds);
            return db.Table<global::Model.Community.SubmissionTerm>().Where(x => terms.Contains(x.TermId)).OrderBy(x => x.HeadId).ThenBy(y => y.Position).ToList();
        }

        /// <summary>
        /// Reads all MetaSubmission rows in DocumentId order, decodes each, and keeps those whose
        /// Content shares at least one term id with fielding2.
        /// </summary>
        public IEnumerable<IMetaSubmission> GetAllSubmissionDocOccurrences(IEnumerable<int> fielding1, IEnumerable<int> fielding2, HashSet<int> tocFilter)
        {
            List<MetaSubmission> toReturn = new List<MetaSubmission>();
            foreach (var current in db.Query<MetaSubmission>("Select * FROM MetaSubmission ORDER BY DocumentId;").ToList())
            {
                current.Decode();
                if (current.Content.Intersect(fielding2).Any())
                {
                    toReturn.Add(current);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// First checks stored notes against the title's versions; a failed check clears all notes,
        /// resets the version's last sync time to DateTime.MinValue and stops. Otherwise each
        /// received note replaces any stored note and ranges with the same ids, and is stored again
        /// with the local version unless its state is Deleted. A null response changes nothing, and
        /// the sync time is not updated.
        /// </summary>
        public void HandleGlobalNotesForVersion(IGetGlobalNotesForVersionResponse getGlobalNotesForVersion, int localVersionId, List<int> existingVersionsForTitle)
        {
            if (!GlobalNoteIntegrityCheck(existingVersionsForTitle.ConvertAll(x => (long)x)))
            {
                ReplaceCommunityConfig(CommunityConfigKey.LastGlobalNoteSync, DateTime.MinValue.ToString("o"), localVersionId);
                return;
            }
            if (getGlobalNotesForVersion == null)
            {
                return;
            }
            foreach (var note in getGlobalNotesForVersion.Notes)
            {
                if (db.Table<GlobalNote>().Any(x => x.TableId == note.TableId))
                {
                    // Delete by primary key, with all its stored ranges, so the note is stored
                    // again with only the received ranges.
                    db.Delete<GlobalNote>(note.TableId);
                    db.Execute("DELETE FROM GlobalNoteRange WHERE GlobalNoteId = ?", note.TableId);
                }
                foreach (var range in getGlobalNotesForVersion.Ranges.Where(x => x.GlobalNoteId == note.TableId))
                {
                    try
                    {
                        // Failures while removing a range are swallowed, so one bad range does not
                        // stop the note.
                        if (db.Table<GlobalNoteRange>().Any(x => x.TableId == range.TableId))
                        {
                            db.Delete<GlobalNoteRange>(range.TableId);
                        }
                    }
                    catch
                    {
                    }
                }
                // A Deleted note is only removed, so its earlier deletion above is final.
                if (note.FriendlyNoteState != GlobalNoteState.Deleted)
                {
                    note.VersionId = localVersionId;
                    db.Insert(note as GlobalNote);
                    foreach (var range in getGlobalNotesForVersion.Ranges.Where(x => x.GlobalNoteId == note.TableId))
                    {
                        db.Insert(range as GlobalNoteRange);
                    }
                }
            }
            // The recorded sync time is five minutes behind the current UTC time, in round-trip
            // format.
            ReplaceCommunityConfig(CommunityConfigKey.LastGlobalNoteSync, (DateTime.UtcNow - new TimeSpan(0, 5, 0)).ToString("o"), localVersionId);
        }

        /// <summary>
        /// Looks at the versions of notes in state 0 or 1; if any of them is missing from the
        /// title's version list, deletes every note and range and returns false. For example,
        /// versions {3,4} present with list {3} wipes both tables. No such notes means true.
        /// </summary>
        private bool GlobalNoteIntegrityCheck(List<long> existingVersionsForTitle)
        {
            var versionsPresent = db.Table<GlobalNote>().Where(x => x.State == (short)GlobalNoteState.PUBLIC || x.State == (short)GlobalNoteState.IN_REVIEW).ToList().Select(x => x.VersionId).Distinct().ToList();
            if (versionsPresent.Count > 0 && versionsPresent.Any(x => !existingVersionsForTitle.Contains(x)))
            {
                db.DeleteAll<GlobalNote>();
                db.DeleteAll<GlobalNoteRange>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns notes in state 0 or 1 for the version, and the ranges of each note gathered one
        /// note at a time. When no note matches, both outputs are empty lists.
        /// </summary>
        public void GetLocalGlobalNotes(int versionId, out IEnumerable<IGlobalNote> globalNotes, out IEnumerable<IGlobalNoteRange> globalNoteRanges)
        {
            var toReturn = new List<GlobalNoteRange>();
            globalNotes = db.Table<GlobalNote>().Where(x => (x.State == (short)GlobalNoteState.PUBLIC || x.State == (short)GlobalNoteState.IN_REVIEW) && x.VersionId == versionId).ToList();
            if (!globalNotes.Any())
            {
                globalNotes = new List<IGlobalNote>();
                globalNoteRanges = new List<IGlobalNoteRange>();
            }
            else
            {
                foreach (var note in globalNotes)
                {
                    toReturn.AddRange(db.Table<GlobalNoteRange>().Where(x => x.GlobalNoteId == note.TableId));
                }
                globalNoteRanges = toReturn;
            }
        }

        /// <summary>
        /// Groups the document's ranges by note and keeps a group only when its note exists, is
        /// visible, belongs to the version, and is not Pending unless the caller may manage content
        /// review. Each kept range becomes a relational range with start and end term/character
        /// positions.
        /// </summary>
        public IEnumerable<IRelationalGlobalNoteRange> GetGlobalNoteRangesForHeader(int versionId, int headerId, bool canManageContentReview)
        {
            var globalNoteRanges = new List<IRelationalGlobalNoteRange>();

            try
            {
                var query = db.Table<GlobalNoteRange>().Where(range => range.DocumentId == headerId);
                // just grab all the globalnoteranges
                foreach (var group in query.GroupBy(range => range.GlobalNoteId).ToList())
                {
                    var globalNote = db.Find<GlobalNote>(group.Key);

                    if (globalNote == null || !globalNote.IsVisible)
                    {
                        continue;
                    }

                    if (!canManageContentReview && globalNote.FriendlyNoteState == GlobalNoteState.Pending)
                    {
                        continue;
                    }

                    if (globalNote == null || globalNote.VersionId != versionId)
                    {
                        continue;
                    }

                    foreach (var range in group)
                    {
                        globalNoteRanges.Add(new RelationalGlobalNoteRange(globalNote,
                            new Position(range.StartTermIndex, range.StartTermCharacterIndex),
                            new Position(range.EndTermIndex, range.EndTermCharacterIndex), range.DocumentId));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (_logger != null)
                {
                    _logger.WarnFormat("Error encountered when querying for ranges {0}", ex);
                }
                // On an error, the exception is logged, any open transaction is rolled back and
                // the ranges gathered so far are returned.
                db.Rollback();
            }

            return globalNoteRanges;
        }

        public IEnumerable<long> GlobalNotesForDoc(int headId)
        {
            // The document id is formatted straight into the SQL text. The query gives the ids
            // only, so each note is read whole by its id; one that a global note sync has removed
            // meanwhile, and one whose text is empty, are dropped from the ids returned.
            var notes = db.Query<GlobalNote>(string.Format(GetGlobalNotesForDoc, headId)).Select(X => db.Find<GlobalNote>(X.TableId));
            return notes.Where(X => X != null && X.Note != string.Empty).Select(X => X.TableId);
        }

        /// <summary>
        /// Turns each pair of note id and hit flag into a ContentGlobalNote, keeping the input
        /// order.
        /// </summary>
        public IEnumerable<IContentGlobalNote> CreateContentGlobalNotes(IEnumerable<KeyValuePair<long, bool>> result)
        {
            var toReturn = new List<IContentGlobalNote>();
            foreach (var current in result)
            {
                toReturn.Add(new ContentGlobalNote
                {
                    Id = current.Key,
                    IsHit = current.Value
                });
            }

            return toReturn;
        }
    }
}
