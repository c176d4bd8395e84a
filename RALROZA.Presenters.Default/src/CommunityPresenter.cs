/*
 * Moves community form submissions, their attachments and global notes between the server, through
 * the sync manager, and the loaded book's community store. LoadBook must be called first, because
 * every other method reads the book, configuration and sync manager it stores.
 * DownloadNewSubmissions fetches the submissions changed since the last sync and saves them, then
 * fetches attachments and reports progress through the download's RowCTR. UploadSubmission sends
 * one submission and then its attachments, resends anything queued from earlier failures, and
 * queues whatever fails this time. Global-note handling is serialized by a lock shared by all
 * instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROZA.Utility.Enums;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using Common.Communication;
using RALROZA.Model.Interfaces.UserContent;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using RALROZA.Common;
using static RALROZA.Interfaces.Service;
using Model.Community;
using Model;
using RALROZA.Model.Interfaces.Community;

namespace RALROZA.Presenters.Default
{
    public class CommunityPresenter
    {
        private IConfiguration configuration;
        private ISyncManager syncManager;
        private IBookClass book;
        public HashSet<Guid> TitleSubmissions;
        public CommunityPresenter() { }
        public void LoadBook(IConfiguration configuration, ISyncManager sync, IBookClass newBook)
        {
            book = newBook;
            this.configuration = configuration;
            syncManager = sync;
        }

        /// <summary>
        /// Errors are logged and never thrown to the caller. RowCTR is set to 7 after the
        /// submission list arrives, 70 before attachments, and then climbs toward 100 as
        /// attachments are fetched.
        /// </summary>
        public async Task DownloadNewSubmissions(IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket)
        {
            try
            {
                // The start time is taken before the request, so anything created while the
                // download runs is asked for again next time instead of falling between two sync
                // times.
                var syncStart = DateTime.UtcNow;
                var lastDownloadTime = book.Community.GetLastCommunitySync();

                var resp = syncManager.DownloadUserFormSubmissions(configuration.VersionInfo[book.VersionId].TitleRef, lastDownloadTime);

                // Null lists become empty before the status check, so the loop, the First lookup
                // and RemoveRejects below need no null checks.
                resp.Submissions ??= new List<IUserFormSubmission>();
                resp.Definitions ??= new List<IUserFormDefinition>();
                resp.Rejections ??= new List<IUserFormSubmission>();

                if (resp.Status != StatusCode.OK)
                {
                    Log.Error($"Could not download submissions. Comm status was {resp.Status}");
                    return;
                }

                var subDefPair = new List<ISubmissionDefinitionPair>();
                foreach (var it in resp.Submissions)
                {
                    // First throws if a submission's definition is missing from the response, and
                    // the outer catch then logs and abandons the whole download.
                    var def = resp.Definitions.First(x => x.TableId == it.UserFormDefinitionId);
                    subDefPair.Add(new SubmissionDefinitionPair()
                    {
                        UserFormSubmissionRef = it.TableGuid,
                        UserFormsDefinitionRef = def.TableGuid
                    });
                }
                download.RowCTR = 7;
                configuration.SetLocalDownloadState(download, progress, socket, false);
                await book.Community.SaveSubmissions(resp.Submissions, resp.Definitions, subDefPair, download, progress);
                // The sync time is stored as a round-trip "o" string only after SaveSubmissions
                // completes, so if saving throws, the next run asks again from the older time.
                book.Community.UpdateCommunityConfig(CommunityConfigKey.LastCommunitySync, syncStart.ToString("o"));
                
                //removing submissions that are marked to be rejected by server or customerAdmin
                book.Community.RemoveRejects(resp.Rejections);
                // If no first attachment download is recorded for the title, every submission
                // since DateTime.MinValue is requested again and all of their attachments are
                // fetched; otherwise only this run's new submissions get their attachments.
                if (!book.Community.IsAnyFirstAttachmentDownloadDoneForTitle())
                {
                    var fullresp = syncManager.DownloadUserFormSubmissions(configuration.VersionInfo[book.VersionId].TitleRef, DateTime.MinValue);
                    // Only a null submission list ends this path early, with progress set straight
                    // to 100; the response status is not consulted here.
                    if (fullresp.Submissions == null)
                    {
                        download.RowCTR = 100;
                        progress.Report(download);
                        return;
                    }

                    download.RowCTR = 70;
                    configuration.SetLocalDownloadState(download, progress, socket, false);
                    // Submissions are handled in batches of 10, and each batch's downloads run in
                    // parallel, so at most 10 requests are in flight at once.
                    for (int i = 0; i < fullresp.Submissions.Count(); i+=10)
                    {
                        var splicedSubs = fullresp.Submissions.Skip(i).Take(10);
                        // A concurrent dictionary is used because the tasks add to it at the same
                        // time; TryAdd keeps the first entry if a submission Guid repeats.
                        ConcurrentDictionary<Guid, IEnumerable<IUserFormSubmissionAttachment>> batch = new();

                        List<Task> batchTasks = new();
                        foreach (var sub in splicedSubs)
                        {
                            batchTasks.Add(Task.Run(() =>
                            {
                                // Each download is tried up to 10 times. The tenth failure
                                // rethrows, which faults the task, makes WhenAll throw and sends
                                // control to the outer catch, while earlier batches stay saved.
                                var retry = 0;
                                while (true)
                                {
                                    try
                                    {
                                        var attachmentResp = syncManager.DownloadUserFormAttachments(configuration.VersionInfo[book.VersionId].TitleRef, sub.TableGuid);
                                        if (attachmentResp is null || attachmentResp.Status != StatusCode.OK) throw new Exception($"Could not download attachments. Comm status was {attachmentResp?.Status}");

                                        if (attachmentResp.Attachments == null)
                                        {
                                            attachmentResp.Attachments = new List<IUserFormSubmissionAttachment>();
                                        }
                                        batch.TryAdd(sub.TableGuid, attachmentResp.Attachments);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("Could not fetch attachments. Error was: " + ex.Message + "\n" + ex.StackTrace);
                                        retry++;
                                        if (retry >= 10) throw;
                                        continue;
                                    }
                                    break;
                                }

                            }));
                        }
                        await Task.WhenAll(batchTasks);

                        // Results are saved on the awaiting code after the whole batch finishes,
                        // so the worker tasks never write to the community store. Each submission
                        // is marked done only after its attachments are saved.
                        foreach (var attach in batch)
                        {
                            book.Community.SaveAttachments(attach.Value, attach.Key);
                            book.Community.AddFirstAttachmentDownloadDone(attach.Key);
                        }
                        // Maps batch progress onto 70–100. For example, with 25 submissions and i
                        // = 10: min(20, 25) = 20, 20 / 25 × 30 = 24, and 24 + 70 = 94. The last
                        // batch gives 25 / 25 × 30 + 70 = 100.
                        download.RowCTR = (long)Math.Floor(((decimal)Math.Min(i + 10, fullresp.Submissions.Count()) / fullresp.Submissions.Count() * 30)) + 70;

                        progress.Report(download);
                    }
                }
                else
                {
                    // GetAttachments logs and swallows download failures, so one bad submission
                    // does not stop the loop. For example, 3 of 4 gives floor(22.5) + 70 = 92.
                    // With no new submissions, nothing past the earlier 70 is reported.
                    int ctr = 0;
                    foreach (var sub in resp.Submissions)
                    {
                        ctr++;
                        GetAttachments(sub.TableGuid);
                        download.RowCTR = (long)Math.Floor(((decimal)ctr / resp.Submissions.Count() * 30)) + 70;

                        progress.Report(download);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not download submissions.", ex);
            }
        }

        /// <summary>
        /// Throws on a null or non-OK response. A null attachment list is saved as empty, so the
        /// submission is still marked as downloaded.
        /// </summary>
        public void DownloadAttachments(Guid userFormSubmissionRef)
        {
            var attachmentResp = syncManager.DownloadUserFormAttachments(configuration.VersionInfo[book.VersionId].TitleRef, userFormSubmissionRef);
            if (attachmentResp is null || attachmentResp.Status != StatusCode.OK) throw new Exception($"Could not download attachments. Comm status was {attachmentResp?.Status}");

            if (attachmentResp.Attachments == null)
            {
                attachmentResp.Attachments = new List<IUserFormSubmissionAttachment>();
            }
            book.Community.SaveAttachments(attachmentResp.Attachments, userFormSubmissionRef);
            book.Community.AddFirstAttachmentDownloadDone(userFormSubmissionRef);
        }

        /// <summary>
        /// The submission is uploaded first, and its attachments only if that succeeds.
        /// associatedTitles must not be null, because Where throws on null. The attachments are
        /// normalized to empty before the null-submission check.
        /// </summary>
        public void UploadSubmission(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormDefinitionRef, IEnumerable<Guid> associatedTitles)
        {
            attachments ??= new List<IUserFormSubmissionAttachment>();
            if (sub == null) throw new ArgumentException("Can't submit a null submission...");
            // A fresh Guid gives the submission a key for the mapping dictionaries, and it is
            // written back to the caller's object.
            if (sub.TableGuid == Guid.Empty)
            {
                sub.TableGuid = Guid.NewGuid();
            }

            var titleRef = configuration.VersionInfo[book.VersionId].TitleRef;
            var versionRef = configuration.VersionInfo[book.VersionId].VersionRef;

            // The current title always comes first. Other associated titles follow, with the
            // current title filtered out, but any duplicates among them are kept.
            var titleSubmissionMapping = new Dictionary<Guid, List<Guid>>();
            titleSubmissionMapping.Add(sub.TableGuid, new List<Guid>());
            titleSubmissionMapping[sub.TableGuid].Add(titleRef);

            foreach (var guid in associatedTitles.Where(g => g != titleRef))
            {
                titleSubmissionMapping[sub.TableGuid].Add(guid);
            }

            // The copy is needed because Dictionary<Guid, List<Guid>> cannot be passed where
            // Dictionary<Guid, IEnumerable<Guid>> is expected, since Dictionary is not covariant.
            var titleSubmissionMappingTmp = new Dictionary<Guid, IEnumerable<Guid>>();
            foreach (var t in titleSubmissionMapping)
            {
                titleSubmissionMappingTmp.Add(t.Key, t.Value);
            }

            var versionSubmissionMapping = new Dictionary<Guid, Guid>();
            versionSubmissionMapping.Add(sub.TableGuid, versionRef);

            var submissionDefinitionMapping = new Dictionary<Guid, Guid>();
            submissionDefinitionMapping.Add(sub.TableGuid, userFormDefinitionRef);

            var submissionResp = syncManager.UploadUserFormSubmissions(new[] { sub }, titleSubmissionMappingTmp, versionSubmissionMapping, submissionDefinitionMapping);
            if (submissionResp == StatusCode.OK)
            {
                var attachmentResp = syncManager.UploadUserFormAttachments(titleRef, sub.TableGuid, attachments);
                if (attachmentResp.Status == StatusCode.OK)
                {
                    // if we're uploading an attachment, we've probably got submissions to send as well
                    var submissionsToUpload = book.Community.GetUnuploadedSubmissions(out titleSubmissionMapping, out submissionDefinitionMapping, out versionSubmissionMapping, titleRef);
                    if (submissionsToUpload != null && submissionsToUpload.Any())
                    {
                        // Copied into the IEnumerable-valued dictionary for the same type reason
                        // as the first upload.
                        titleSubmissionMappingTmp = new Dictionary<Guid, IEnumerable<Guid>>();
                        foreach (var t in titleSubmissionMapping)
                        {
                            titleSubmissionMappingTmp.Add(t.Key, t.Value);
                        }

                        var submissionRetry = syncManager.UploadUserFormSubmissions(submissionsToUpload, titleSubmissionMappingTmp, versionSubmissionMapping, submissionDefinitionMapping);
                        if (submissionRetry == StatusCode.OK)
                        {
                            // if submission retries went well, try and upload every pending attachment
                            PurgeUnuploadedSubmissions();

                            // Queued attachments are keyed by submission Guid and are all sent
                            // under the current title.
                            foreach (var attach in book.Community.GetUnuploadedAttachments())
                            {
                                var attachRetry = syncManager.UploadUserFormAttachments(titleRef, attach.Key, attach.Value);
                                if (attachRetry.Status == StatusCode.OK)
                                {
                                    PurgeUnuploadedAttachments(attach.Key);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // if attachments fail
                    SaveFailedAttachments(sub, attachments);
                }
            }
            else
            {
                // if submission fails
                SaveFailedSubmission(sub, attachments, userFormDefinitionRef, versionRef);
            }
        }

        /// <summary>
        /// A non-empty ref first sends a read receipt for that submission and then asks the store
        /// for the next critical one. Guid.Empty skips the receipt. Any exception, including a
        /// failed receipt, is logged and returns null.
        /// </summary>
        public IUserFormSubmissionViewModel GetNextCriticalUserFormSubmission(Guid userFormSubmissionRef)
        {
            try
            {
                if (!userFormSubmissionRef.Equals(Guid.Empty))
                {
                    syncManager.UploadUserReadReceipt(userFormSubmissionRef, configuration.VersionInfo[book.VersionId].TitleRef);
                }
                return book.Community.GetNextCriticalUserFormSubmission(userFormSubmissionRef);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
            
        }

        private void SaveFailedSubmission(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormDefinitionRef, Guid versionRef)
        {
            book.Community.SaveFailedSubmission(sub, attachments, userFormDefinitionRef, versionRef);
        }

        private void SaveFailedAttachments(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments)
        {
            book.Community.SaveFailedAttachments(sub, attachments);
        }

        private void PurgeUnuploadedAttachments(Guid userFormSubmissionRef)
        {
            book.Community.PurgeUnuploadedAttachments(userFormSubmissionRef);
        }

        private void PurgeUnuploadedSubmissions()
        {
            book.Community.PurgeUnuploadedSubmissions();
        }

        /// <summary>
        /// ToList materializes the store's results, and OfType then keeps only concrete
        /// UserFormSubmissionViewModel instances, dropping any other implementation.
        /// </summary>
        public IEnumerable<UserFormSubmissionViewModel> GetAllSubmissions()
        {
            return book.Community.GetAllSubmissions().ToList().OfType<UserFormSubmissionViewModel>();
        }

        /// <summary>
        /// Tries a fresh download first. On failure it logs a warning and still returns whatever
        /// attachments are stored locally.
        /// </summary>
        public IEnumerable<IUserFormSubmissionAttachment> GetAttachments(Guid userFormSubmissionRef)
        {
            try
            {
                DownloadAttachments(userFormSubmissionRef);
            }
            catch(Exception ex)
            {
                Log.WarnFormat("Could not fetch community attachments. {0}", ex);
            }

			return book.Community.GetAttachments(userFormSubmissionRef);
        }

        /// <summary>
        /// Exceptions are logged and turned into null, so callers must handle a null definition.
        /// </summary>
        public IUserFormDefinition GetActiveUserFormDefinition(int formType)
        {
            try
            {
                return book.Community.GetActiveUserFormDefinition(formType);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }
        public IUserFormSubmissionAttachment GetAttachment(Guid attachmentRef)
        {
			return book.Community.GetAttachment(attachmentRef);
        }

        /// <summary>
        /// Exceptions are logged and turned into null, so callers must handle a null view model.
        /// </summary>
        public IUserFormSubmissionViewModel GetUserFormSubmission(long userFormSubmissionId)
        {
            try
            {
                return book.Community.GetUserFormSubmission(userFormSubmissionId);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Global-note syncs run one at a time: each deletes and inserts the notes received since the last one, and the
        /// open books' access loops and a put sync the same rows (two at once failed with a UNIQUE constraint).
        /// </summary>
        private static readonly object GlobalNoteSyncLock = new object();

        /// <summary>
        /// The last sync time is read from community config, falling back to DateTime.MinValue
        /// written as an "o" string, so the first run asks for every note. Notes since that time
        /// are fetched for this version and handed to the store with the version id and the ids of
        /// all versions of the book's title. The lock is static, so it covers every presenter
        /// instance.
        /// </summary>
        public void HandleGlobalNotesForVersion()
        {
            lock (GlobalNoteSyncLock)
                book.Community.HandleGlobalNotesForVersion(syncManager.GetGlobalNotesForVersion(configuration.VersionInfo[book.VersionId].VersionRef , DateTime.Parse(book.Community.GetCommunityConfig(CommunityConfigKey.LastGlobalNoteSync, DateTime.MinValue.ToString("o"), book.VersionId).Value), out StatusCode status), book.VersionId, configuration.TitleInfo[configuration.VersionInfo[book.VersionId].TitleId].Versions.ToList().Select(x => x.Id).ToList());
        }


        public void GetLocalGlobalNotes(int versionId, out IEnumerable<IGlobalNote> globalNotes, out IEnumerable<IGlobalNoteRange> globalNoteRanges)
        {
            book.Community.GetLocalGlobalNotes(versionId, out globalNotes, out globalNoteRanges);
        }

        /// <summary>
        /// Both STATUS_OK and STATUS_NOTCHANGED count as success; any other status throws.
        /// </summary>
        public void UpdateGlobalNote(RALROZA.Model.GlobalNote note, List<RALROZA.Model.GlobalNoteRange> ranges)
        {
            syncManager.PutGlobalNote(configuration.VersionInfo[book.VersionId].VersionRef, note, ranges, out StatusCode status);
            if (status != StatusCode.STATUS_OK && status != StatusCode.STATUS_NOTCHANGED) throw new Exception($"Could not upload the global note. Comm status was {status}");
        }

        /// <summary>
        /// The range calculation itself is delegated to the book's user content. Each resulting
        /// range is copied into a GlobalNoteRange for the given note, with its own new Guid; an
        /// empty result gives an empty list.
        /// </summary>
        public List<RALROZA.Model.GlobalNoteRange> GenerateGlobalNoteRanges(int firstSegmentId,
                                                                         int firstWordCount,
                                                                         int firstOffset,
                                                                         int secondSegmentId,
                                                                         int secondWordCount,
                                                                         int secondOffset,
                                                                         int globalNoteId)
        {
            List<RALROZA.Model.GlobalNoteRange> GlobalNoteRanges = new();
            var ranges = book.UserContent.GenerateAnnotationRanges(firstSegmentId, firstWordCount, firstOffset, secondSegmentId, secondWordCount, secondOffset);
            foreach (var range in ranges)
            {
                GlobalNoteRanges.Add(new RALROZA.Model.GlobalNoteRange()
                {
                    DocumentId = range.DocId,
                    EndTermCharacterIndex = range.End.TermCharacterIndex,
                    EndTermIndex = range.End.TermIndex,
                    GlobalNoteId = globalNoteId,
                    StartTermCharacterIndex = range.Start.TermCharacterIndex,
                    StartTermIndex = range.Start.TermIndex,
                    TableGuid = Guid.NewGuid(),
                    TableId = -1
                });
            }


            return GlobalNoteRanges;
        }

    }
}
