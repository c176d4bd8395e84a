/*
 * Wraps one communication channel for one session. The small request methods pass Session and the
 * channel's ProtocolId, time the call, log it, and turn failures into ClientError or null. The
 * download path fetches a title in two phases. First, DownloadPiece fetches ten byte ranges in
 * parallel into _PartOne_ files, and StitchBookFile joins them and checks the MD5 checksum. Then
 * FingerprintAndComplete pulls book-table rows into _PartTwo_ files, and StitchFingerprinting
 * writes them into content storage. Both phases share the mutable download state object, save
 * resume positions in a Tracker, and return UserOk on a user pause so the part files stay for a
 * later call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Communication;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Presenters.Default
{
    using Interfaces = RALROZA.Interfaces;

    public partial class SyncManager : ISyncManager
    {
        private readonly string application;
        private readonly ICommunicationChannel channel;
        private readonly ILogManager logger;
        private Stopwatch spamProtector;
        private bool memoryOnlySaving;

        /// <summary>
        /// Sets the fields every request needs and starts spamProtector; the public constructor
        /// chains here before it sets Session.
        /// </summary>
        private SyncManager(ICommunicationChannel channel, string application, ILogManager logger)
        {
            this.channel = channel;
            this.logger = logger;
            this.application = application;
            this.spamProtector = Stopwatch.StartNew();
        }

        public SyncManager(ICommunicationChannel channel, string application, ILogManager logger, Guid session, bool memoryOnlySaving)
            : this(channel, application, logger)
        {
            Session = session;
            this.memoryOnlySaving = memoryOnlySaving;
        }

        /// <summary>
        /// Returns the server's status for the access check, or ClientError if the channel call
        /// throws, so callers cannot tell a local fault from a server answer of ClientError.
        /// </summary>
        public StatusCode CheckAccess(Guid titleRef)
        {
            StatCode serverStatus = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();
                // The out status values are filled by the channel but ignored; only
                // response.Status is returned.
                IRequestAccessCheckResponse response = channel.PutCheckAccessRequest(channel.ProtocolId, titleRef, Session, out serverStatus, out userSessionStatusValues);
                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("CheckAccess request for versionRef {0} took {1} ms", titleRef, spawn.ElapsedMilliseconds);
                return response.Status;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not Check access. Exception was: ", ex);
                return StatusCode.ClientError;
            }
        }

        /// <summary>
        /// Has no try/catch, so channel exceptions reach the caller, and the out status values are
        /// discarded.
        /// </summary>
        public IRegisterOfflinePackageResponse RegisterOfflinePackage(long targetUserId)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            return channel.PutOfflinePackageRegistrationRequest(
                    channel.ProtocolId,
                    Session,
                    targetUserId,
                    out serverError,
                    out userSessionStatusValues);
        }

        /// <summary>
        /// Unlike the other requests, this one sends no Session; the server is given only the
        /// license.
        /// </summary>
        public IRedeemOfflinePackageRegistrationResponse RedeemOfflinePackage(Guid license)
        {
            StatCode dUnused = default;
            UserSessionStatusValues uUnused = default;
            return channel.PutOfflinePackageRedemptionRequest(
                channel.ProtocolId,
                license,
                out dUnused,
                out uUnused);
        }

        /// <summary>
        /// The three dictionaries go to the channel unchanged, keyed by submission or definition
        /// reference. Any exception becomes ClientError rather than propagating.
        /// </summary>
        public StatusCode UploadUserFormSubmissions(IEnumerable<IUserFormSubmission> submissions,
                                                    Dictionary<Guid, IEnumerable<Guid>> submissionToTitles,
                                                    Dictionary<Guid, Guid> submissionToVersionRef,
                                                    Dictionary<Guid, Guid> userFormDefinitionRef)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();


                var uploadResponse = channel.PutUserFormSubmissionsRequest(channel.ProtocolId, submissions, submissionToTitles, submissionToVersionRef, Session, userFormDefinitionRef, out serverError, out userSessionStatusValues);
                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("UploadUserFormSubmissions request took {0} ms", spawn.ElapsedMilliseconds);
                return uploadResponse.Status;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not upload user form submission(s). Exception was: ", ex);
                return StatusCode.ClientError;
            }
        }

        /// <summary>
        /// Returns the raw response, or null when the channel call throws, so callers must
        /// null-check before reading it.
        /// </summary>
        public IPutUserFormsDownloadResponse DownloadUserFormSubmissions(Guid titleRef, DateTime lastCommunitySync)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();
                var downloadResponse = channel.PutUserFormSubmissionsDownloadRequest(channel.ProtocolId, titleRef, lastCommunitySync, Session, out serverError, out userSessionStatusValues);

                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("UploadUserFormSubmissions request took {0} ms", spawn.ElapsedMilliseconds);
                return downloadResponse;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not download user form submission(s). Exception was: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the submission download: the response on success, null on any exception.
        /// </summary>
        public IGetChatTitleStateResponse GetChatTitleState(Guid versionRef)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();
                var downloadResponse = channel.GetChatTitleProcessingState(channel.ProtocolId, Session, versionRef, out serverError, out userSessionStatusValues);

                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("GetChatTitleState request took {0} ms", spawn.ElapsedMilliseconds);
                return downloadResponse;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not download user form submission(s). Exception was: ", ex);
                return null;
            }
        }


        /// <summary>
        /// Times the call but logs no duration; any exception is logged and turned into null.
        /// </summary>
        public IPutUserFormAttachmentDownloadResponse DownloadUserFormAttachments(Guid titleRef, Guid userFormSubmissionRef)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();
                var downloadResponse = channel.PutUserFormAttachmentDownloadRequest(channel.ProtocolId, Session, userFormSubmissionRef, titleRef, out serverError, out userSessionStatusValues);

                spawn.Stop();
                return downloadResponse;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not download user form submission(s). Exception was: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the attachments for one submission under a title and returns the response, or null
        /// if the channel throws.
        /// </summary>
        public IPutUserFormAttachmentUploadResponse UploadUserFormAttachments(Guid titleRef, Guid userFormSubmissionRef, IEnumerable<IUserFormSubmissionAttachment> attachments)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();
                var uploadResponse = channel.PutUserFormAttachmentUploadRequest(channel.ProtocolId, Session, userFormSubmissionRef, titleRef, attachments, out serverError, out userSessionStatusValues);

                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("PutUserFormAttachmentUploadRequest request took {0} ms", spawn.ElapsedMilliseconds);
                return uploadResponse;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not download user form submission(s). Exception was: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the server status for the read receipt, or ClientError when the call throws.
        /// </summary>
        public StatusCode UploadUserReadReceipt(Guid userFormSubmissionRef, Guid titleRef)
        {
            StatCode serverError = default;
            UserSessionStatusValues userSessionStatusValues = default;
            try
            {
                Stopwatch spawn = new Stopwatch();
                spawn.Start();


                var uploadResponse = channel.PutUserReadReceiptUploadRequest(channel.ProtocolId, Session, userFormSubmissionRef, titleRef, out serverError, out userSessionStatusValues);
                spawn.Stop();
                Interfaces.Service.Log.InfoFormat("UploadUserReadReceipts request took {0} ms", spawn.ElapsedMilliseconds);
                return uploadResponse.Status;
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error("Could not upload user read receipts. Exception was: ", ex);
                return StatusCode.ClientError;
            }
        }
        #region UPGRADE/DOWNLOAD


        /// <summary>
        /// Runs both download phases for one version and returns UserOk on pause, DownloadFailed on
        /// any exception, or FingerprintAndComplete's result. targetFolder is used as the final
        /// file path, and part files are named by appending suffixes to it.
        /// </summary>
        public async Task<StatusCode> DownloadTitleDangerous(IDownloadStateInfoLocal download, Guid versionRef, string targetFolder, IFileManager fmngr, IConfiguration config, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, Guid titleRef)
        {
            try
            {
                GetBookShell(download, versionRef);
                // Picks the book table's shell from the deserialized ServerByteInstructions; its
                // TableMax is the book-table row count added to RowTotal below.
                var thisShell = ((ITableShells)channel.SerializerTool.Deserialize(TableRef.VersionInfoTable,
                    download.ServerByteInstructions)).Infos.FirstOrDefault(x => x.TableId == TableRef.BookTable);
                // Offset 0 and length -1 make this request serve only to learn ContentLength; its
                // stream is closed unread at both exits below.
                var theFullSize = channel.FileRequestDL(channel.ProtocolId, versionRef, Session, 0, 0, -1);
                // A RowCTR of zero marks a fresh download, so the totals are reset. On a resume,
                // the saved counters and LastCoveredRange are kept.
                if (download.RowCTR == 0)
                {
                    download.ContentLength = theFullSize.ContentLength;
                    download.DownloadType = DownloadType.DataAndFile;
                    download.IsPaused = false;
                    download.RowCTR = 0;
                    // One progress total covers both phases: the file's bytes plus the book-table
                    // rows, because DownloadPiece adds bytes to RowCTR.
                    download.RowTotal = theFullSize.ContentLength + thisShell.TableMax;
                    download.LastCoveredRange = 0;
                }
                config?.SetLocalDownloadState(download, progress, socket);
                // The secret is stored through InsertA and passed on for storage; expectedChecksum
                // is checked after the file is stitched.
                var returnMetaP = RequestKey(versionRef, out string secret, out string expectedChecksum);
                logger.Info("File access received. Getting download stream.");
                if (returnMetaP == StatusCode.InvalidAccess)
                {
                    theFullSize.GetResponseStream()?.Close();
                    return StatusCode.InvalidAccess;
                }
                config?.InsertA(download.VersionId, secret);
                theFullSize.GetResponseStream()?.Close();

                // With a length of 105, chunk is 10 and finalChunk is 105 - 90 = 15, so pieces 0–8
                // cover [0,10) through [80,90) and piece 9 covers [90,105).
                var chunk = (long)Math.Floor(theFullSize.ContentLength / 10.0);
                var finalChunk = theFullSize.ContentLength - (long)(Math.Floor(theFullSize.ContentLength / 10.0) * 9);
                List<Task<StatusCode>> Downloads = new List<Task<StatusCode>>();
                // The directory containing the final file must exist before File.Create is called
                // for the part files.
                if (!Directory.Exists(Path.GetDirectoryName(targetFolder)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFolder));
                }
                // One tracker is shared by all ten pieces, and each piece reads and writes only
                // its own index key.
                Tracker tracker = new Tracker(targetFolder, TrackerMode.PartOne);
                for (int ictr = 0; ictr < 9; ictr++)
                {
                    // Copies the loop variable so that each task keeps its own index instead of
                    // the value the loop ends with.
                    var index = ictr;
                    TaskCompletionSource<object> tcs1 = new TaskCompletionSource<object>();
                    Downloads.Add(Task.Run(() =>
                    {
                        try
                        {
                            // All tasks receive the same download object by ref, so pause flags
                            // and RowCTR changes are visible to every piece.
                            return DownloadPiece(chunk * (index), chunk * (index + 1), targetFolder + "_PartOne_" + (index), versionRef, ref download, progress, socket, config, index, tracker);
                        }
                        catch (Exception ee)
                        {
                            tcs1.SetException(ee);
                            return StatusCode.CommunicationsFailure;
                        }
                    }));
                }



                TaskCompletionSource<object> tcs2 = new TaskCompletionSource<object>();
                Downloads.Add(Task.Run(() =>
                {
                    try
                    {
                        // The last piece takes the remainder, so ranges add up to ContentLength
                        // even when it is not divisible by ten.
                        return DownloadPiece((theFullSize.ContentLength - finalChunk), theFullSize.ContentLength,
                            targetFolder + "_PartOne_" + 9, versionRef, ref download, progress, socket, config, 9, tracker);
                    }
                    catch (Exception ee)
                    {
                        tcs2.SetException(ee);
                        return StatusCode.CommunicationsFailure;
                    }
                }));

                await Task.WhenAll(Downloads);
                tracker.Dispose();
                if (Downloads.Any(x => x.Status == TaskStatus.Faulted))
                {
                    throw new Exception("A piece faulted!");
                }

                // If any piece stopped for a user pause, the part files and tracker entries are
                // left in place and stitching is skipped.
                if (Downloads.Any(x => x.Result == StatusCode.UserOk))
                {
                    return StatusCode.UserOk;
                }
                // Throws if the MD5 checksum does not match, which sends control to the catch
                // below, where the partial download is deleted.
                StitchBookFile(targetFolder, 10, expectedChecksum);



                return await FingerprintAndComplete(targetFolder, versionRef, secret, fmngr, download, progress, socket, config, titleRef);

            }
            catch (Exception ex)
            {
                // On any failure, deletes the final file, every file in its directory whose name
                // contains the versionRef text, and the stored download state for the matching
                // version, so the next attempt starts clean.
                logger.Error("Could not download. ", ex);
                if (File.Exists(targetFolder))
                {
                    File.Delete(targetFolder);
                }
                var directory = Directory.GetParent(targetFolder).ToString();
                string searchTerm = $@"*{versionRef}*";
                string[] excessPartFiles = Directory.GetFiles(directory, searchTerm);
                foreach (var file in excessPartFiles)
                {
                    File.Delete(file);
                }
                // Finds the config key whose VersionRef equals versionRef; if none matches,
                // FirstOrDefault gives the default key.
                config?.DeleteDownloadState(config.VersionInfo.FirstOrDefault(x => x.Value.VersionRef == versionRef).Key);
                return StatusCode.DownloadFailed;
            }
        }

        /// <summary>
        /// Phase two. Switches the download state to the book table, splits its TableMax rows into
        /// chunks, fetches the chunks with nine workers into _PartTwo_ files, and then stitches
        /// them into content storage. Any exception a worker rethrows propagates out of the awaited
        /// WhenAll.
        /// </summary>
        private async Task<StatusCode> FingerprintAndComplete(string finalPath, Guid versionRef, string secret, IFileManager mngr, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config, Guid titleRef)
        {
            download.LastTableId = TableRef.BookTable;
            download.FromVersion = versionRef.ToString();
            config?.SetLocalDownloadState(download, progress, socket);
            GetBookShell(download, versionRef);
            var bookShells = (ITableShells)channel.SerializerTool.Deserialize(TableRef.VersionInfoTable,
                        download.ServerByteInstructions);
            // RowTotal is reset here to the row count alone, so progress for this phase counts
            // rows, not bytes.
            download.RowTotal = bookShells.Infos.First(x => x.TableId == download.LastTableId).TableMax;
            logger.InfoFormat("Beginning chunk process for {0}. Total rows: {1}", versionRef, download.RowTotal);
            // By default the rows are split into 50 chunks. For files over 1 GiB, the chunk count
            // becomes RowTotal / 10, so each chunk holds about ten rows.
            int ALL_CHUNKS = 50;
            int CORES = 10;

            if (download.ContentLength > 1024 * 1024 * 1024)
            {
                CORES = 10;
                ALL_CHUNKS = (int)Math.Floor((double)download.RowTotal / CORES);
            }


            // With RowTotal 1234 and 50 chunks, chunk is 24 and finalChunk is 1234 - 24 × 49 = 58.
            // With RowTotal 30, chunk is 0 and the last chunk holds all 30 rows.
            var chunk = (int)Math.Floor((double)download.RowTotal / ALL_CHUNKS);
            var finalChunk = (int)download.RowTotal - (int)(Math.Floor((double)download.RowTotal / ALL_CHUNKS) * (ALL_CHUNKS - 1));
            List<Task<StatusCode>> Downloads = new List<Task<StatusCode>>();
            Tracker tracker = new Tracker(finalPath, TrackerMode.PartTwo);
            // The bag holds the piece indices 0 to ALL_CHUNKS-1 and acts as a shared work queue,
            // so a piece put back after a failure is picked up by any worker.
            var pieces = new ConcurrentBag<int>(Enumerable.Range(0, ALL_CHUNKS));
            // CORES - 1 workers run, nine with the value set above.
            for (int ii = 0; ii < (CORES - 1); ii++)
            {
                var localTracker = tracker;
                Downloads.Add(Task.Run(() =>
                {
                    while (pieces.Any())
                    {
                        // Another worker can empty the bag between Any and TryTake, so a failed
                        // take ends this worker.
                        if (!pieces.TryTake(out var ie))
                        {
                            break;
                        }
                        byte[] data = null;
                        if (ie >= 0 && ie != ALL_CHUNKS - 1)
                        {
                            var checkpoint = (long)(chunk * ie);
                            // A tracker entry for this piece overrides the default starting row
                            // chunk × ie.
                            if (localTracker.KeyValuePairs.ContainsKey(ie))
                            {
                                checkpoint = (long)localTracker.KeyValuePairs[ie]["position"];
                            }


                            // Fetches chunk rows of the current table, starting at the checkpoint,
                            // as serialized bytes for this piece.
                            data = HandleArbitraryChunk(download.LastTableId, (int)checkpoint, chunk, versionRef, ref download, progress, socket, config);
                        }
                        else if (ie == ALL_CHUNKS - 1)
                        {
                            var checkpoint = (long)((ALL_CHUNKS - 1) * chunk);
                            if (localTracker.KeyValuePairs.ContainsKey(ie))
                            {
                                checkpoint = (long)localTracker.KeyValuePairs[ie]["position"];
                            }

                            // The last piece starts at chunk × (ALL_CHUNKS - 1) and asks for
                            // finalChunk rows, so it picks up the remainder.
                            data = HandleArbitraryChunk(download.LastTableId, (int)checkpoint, finalChunk, versionRef, ref download, progress, socket, config);
                        }
                        else
                        {
                            continue;
                        }

                        try
                        {
                            // File.Create truncates any earlier part file, so a piece is always
                            // rewritten whole.
                            using (FileStream fs = File.Create(finalPath + "_PartTwo_" + (ie)))
                            {
                                // On pause, the fetched bytes are not written and RowCTR is
                                // lowered by their length, never below zero, before state is saved
                                // and UserOk is returned.
                                if (download.IsPaused)
                                {
                                    download.RowCTR = (download.RowCTR - data.Length < 0) ? 0 : download.RowCTR - data.Length;

                                    logger.Info("Download for file " + config.VersionInfo[download.VersionId].VersionRef + " has been paused by the user. Saving state.");
                                    fs.Close();
                                    download.IsPaused = true;
                                    config.SetLocalDownloadState(download, progress, socket);
                                    return StatusCode.UserOk;
                                }

                                fs.Write(data, 0, data.Length);
                                fs.Flush();
                                if (localTracker != null)
                                {
                                    // Records chunk × ie, the piece's default starting row, so a
                                    // resume requests the whole piece again.
                                    var keyObject = localTracker.KeyValuePairs.GetOrAdd(ie, new JObject());
                                    keyObject["position"] = (long)chunk * ie;
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // A part file held by another process is put back in the bag, so any
                            // worker retries the piece later.
                            if (ex.Message.Contains("because it is being used by another process"))
                            {
                                logger.Warn("File in use, retrying chunk.");
                                pieces.Add(ie);
                                continue;//<-- returning the piece to the bag so it is taken again.
                            }
                            logger.Warn("Chunk failure.", ex);
                            // Other failures fault this worker's task, which makes the awaited
                            // WhenAll throw.
                            throw;
                        }
                    }

                    return StatusCode.Ok;
                }));
            }
            var Result = await Task.WhenAll(Downloads);
            tracker.Dispose();
            // If any worker returned UserOk, the part files are left in place and storage is not
            // written.
            if (Result.Any(sc => sc == StatusCode.UserOk))
            {
                return StatusCode.UserOk;
            }
            StitchFingerprinting(finalPath, ALL_CHUNKS, mngr, download, progress, socket, config, secret);

            return StatusCode.Ok;
        }

        /// <summary>
        /// Reads each _PartTwo_ file in index order, deserializes it with protobuf as RequChR,
        /// writes its rows, and deletes it. Every index from 0 to allChunks-1 must have a part
        /// file, or ReadAllBytes throws.
        /// </summary>
        private void StitchFingerprinting(string finalPath, int allChunks, IFileManager mngr, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config, string key)
        {
            // With config, the storage key and its path segments (title and version references)
            // come from config. Without config, the given key and finalPath are used.
            if (config != null)
            {
                using (var sFile = mngr.NewContentStorage(config.IsA(download.VersionId).Value,
                   new string[] { config.TitleInfo[config.VersionInfo[download.VersionId].TitleId].TitleRef.ToString(), config.VersionInfo[download.VersionId].VersionRef.ToString() }))
                {
                    for (int i = 0; i < allChunks; i++)
                    {
                        using (var ms = new MemoryStream(File.ReadAllBytes(finalPath + "_PartTwo_" + i)))
                        {
                            var specificData = Serializer.Deserialize<RequChR>(ms);
                            sFile.SetRows(specificData.TableIds, specificData.Rows);
                        }
                        File.Delete(finalPath + "_PartTwo_" + i);
                    }

                    // The PartTwo.json file beside the parts is removed only after every part has
                    // been written and deleted.
                    File.Delete(finalPath + "PartTwo.json");
                }
            }
            else
            {
                using (var sFile = mngr.NewContentStorage(key,
                   new string[] { finalPath }))
                {
                    for (int i = 0; i < allChunks; i++)
                    {
                        using (var ms = new MemoryStream(File.ReadAllBytes(finalPath + "_PartTwo_" + i)))
                        {
                            var specificData = Serializer.Deserialize<RequChR>(ms);
                            sFile.SetRows(specificData.TableIds, specificData.Rows);
                        }
                        File.Delete(finalPath + "_PartTwo_" + i);
                    }
                    File.Delete(finalPath + "PartTwo.json");
                }
            }
        }
        /// <summary>
        /// Applies update parts named finalPath + "_" + guid, one for each Guid in used, with
        /// UpdateRows instead of SetRows. config is dereferenced without a check, so it must not be
        /// null.
        /// </summary>
        private void StitchUpdates(string finalPath, ConcurrentBag<Guid> used, IFileManager mngr, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config)
        {
            using (var sFile = mngr.NewContentStorage(config.IsA(download.VersionId).Value,
                       new string[] { config.TitleInfo[config.VersionInfo[download.VersionId].TitleId].TitleRef.ToString(), config.VersionInfo[download.VersionId].VersionRef.ToString() }))
            {
                foreach (var i in used)
                {
                    using (var ms = new MemoryStream(File.ReadAllBytes(finalPath + "_" + i)))
                    {
                        var specificData = Serializer.Deserialize<RequRowsR>(ms);
                        sFile.UpdateRows(specificData.TableIds, specificData.Rows);
                    }


                    File.Delete(finalPath + "_" + i);
                }
            }
        }

        /// <summary>
        /// Variant that takes an explicit secret and versionRef and reads parts named finalPath +
        /// "_" + i, without the _PartTwo_ infix. It deletes no json file.
        /// </summary>
        private void StitchFingerprinting(string finalPath, int allChunks, IFileManager mngr, Guid titleRef, Guid versionRef, string secret)
        {
            using (var sFile = mngr.NewContentStorage(secret, new string[] { versionRef.ToString() }))
            {
                for (int i = 0; i < allChunks; i++)
                {
                    using (var ms = new MemoryStream(File.ReadAllBytes(finalPath + "_" + i)))
                    {
                        var specificData = Serializer.Deserialize<RequChR>(ms);
                        sFile.SetRows(specificData.TableIds, specificData.Rows);
                    }

                    File.Delete(finalPath + "_" + i);
                }
            }
        }

        /// <summary>
        /// Concatenates the ten _PartOne_ files in index order into finalPath using a 10 KB buffer,
        /// deleting each part after it is copied, then compares the file's MD5 hash with
        /// expectedChecksum.
        /// </summary>
        private void StitchBookFile(string finalPath, int allChunks, string expectedChecksum)
        {
            using (var output = File.Create(finalPath))
            {
                for (int i = 0; i < allChunks; i++)
                {
                    var buffSize = 1024 * 10;
                    using (FileStream input = File.OpenRead(finalPath + "_PartOne_" + i))
                    {
                        byte[] bytes = new byte[buffSize];
                        long sizeLeft = input.Length;
                        while (sizeLeft > 0)
                        {
                            var readCount = input.Read(bytes, 0, buffSize);
                            sizeLeft -= readCount;
                            output.Write(bytes, 0, readCount);
                            output.Flush();
                        }
                    }

                    File.Delete(finalPath + "_PartOne_" + i);
                }
                // PartOne.json is removed once all parts are merged, even if the checksum check
                // below then fails.
                File.Delete(finalPath + "PartOne.json");
            }
            // The hash is taken after the output stream's using block ends, so every byte has been
            // written to disk first.
            if (PasswordHash.GetHashMD5(finalPath) != expectedChecksum)
            {
                throw new Exception("Checksums didn't match!");
            }
            logger.InfoFormat("Final checksum for file {0} matches as expected!", finalPath);
        }

        /// <summary>
        /// Downloads bytes [start, end) of the file into chunkFile, resuming from the tracker's
        /// recorded absolute position if the file exists. Returns UserOk on pause and Ok when the
        /// range is complete, and throws after ten failed reads in a row.
        /// </summary>
        private StatusCode DownloadPiece(long start, long end, string chunkFile, Guid versionRef, ref IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config, int index, Tracker tracker = null)
        {
            long skipAdjust = 0; //<-- only applicable if we're using the tracker.
            // With piece 3 covering [30,40) and a tracker position of 36, skipAdjust becomes 6 and
            // start becomes 36: the file is sought to byte 6 and only 4 bytes are requested.
            if (File.Exists(chunkFile) && tracker.KeyValuePairs.ContainsKey(index))
            {
                var trackerAmount = (long)tracker.KeyValuePairs[index]["position"];
                skipAdjust = trackerAmount - start; //<-- how many more bytes into the chunk than previous start value
                start = trackerAmount;
            }
            // OpenOrCreate keeps the bytes already downloaded, whereas File.Create would truncate
            // them.
            using (var fs = File.Exists(chunkFile) ? File.Open(chunkFile, FileMode.OpenOrCreate, FileAccess.ReadWrite) : File.Create(chunkFile))
            {
                fs.Seek(skipAdjust, SeekOrigin.Begin);
                // The first request asks for exactly end - start bytes from the adjusted start.
                Stream stream = channel.FileRequestDL(channel.ProtocolId, versionRef, Session, 0, start, end - start).GetResponseStream();
                Stopwatch watch = new Stopwatch();
                watch.Start();
                byte[] read2 = new byte[81920];
                // accumulated and start both hold the absolute file offset. start grows on each
                // successful read, and accumulated grows only after the bytes are written.
                long accumulated = start;//<-- accumulated and equ to start until clipped.
                while (true)
                {
                    if (stream == null)
                    {
                        throw new Exception("Response was null!");
                    }

                    int read;
                    byte retries = 0;
                    while (true)
                    {
                        try
                        {
                            read = stream.Read(read2, 0, 81920);
                            // A stream that ends early is treated like a read error, so it goes
                            // through the same reconnect path.
                            if (read == 0 && accumulated < end)
                            {
                                throw new IOException("Response stream ended before the requested range was complete.");
                            }
                            start += read;
                            break;
                        }
                        catch (Exception)
                        {
                            // Each failure closes the old stream, ignoring errors from Close, and
                            // reopens it from start with length -1. After the tenth failure in a
                            // row, the exception is rethrown.
                            retries++;
                            try
                            {
                                stream?.Close();
                            }
                            catch (Exception)
                            {
                            }
                            if (retries >= 10)
                            {
                                throw;
                            }
                            // Reopening from start resumes right after the last bytes read; the
                            // open-ended length can return more than the range needs, and the
                            // write below trims the excess.
                            stream = channel.FileRequestDL(channel.ProtocolId, versionRef, Session, 0, start, -1).GetResponseStream();
                        }
                    }

                    // When this read reaches or passes end, only end - accumulated bytes are
                    // written. For example, with accumulated 36, end 40 and a read of 10, only 4
                    // bytes are written.
                    if (accumulated + read >= end)
                    {
                        if (read - (accumulated + read - end) >= 0)
                        {
                            fs.Write(read2, 0, (int)(read - (accumulated + read - end)));
                            if (tracker != null)
                            {
                                var keyObject = tracker.KeyValuePairs.GetOrAdd(index, new JObject());
                                keyObject["position"] = start;
                            }
                        }

                        fs.Flush();

                        break;
                    }
                    // The pause check runs only between reads. The current read is not written,
                    // and the tracker still holds the position before it, so a resume fetches
                    // these bytes again.
                    if (download.IsPaused)
                    {
                        download.RowCTR = (download.RowCTR - read < 0) ? 0 : download.RowCTR - read;
                        logger.Info("Download for file " + config.VersionInfo[download.VersionId].VersionRef + " has been paused by the user. Saving state.");
                        stream.Close();
                        fs.Close();
                        download.IsPaused = true;
                        config.SetLocalDownloadState(download, progress, socket);

                        return StatusCode.UserOk;
                    }
                    fs.Write(read2, 0, read);
                    fs.Flush();
                    // After each full write, start equals the file position reached, which is what
                    // the tracker stores for a resume.
                    if (tracker != null)
                    {
                        var keyObject = tracker.KeyValuePairs.GetOrAdd(index, new JObject());
                        keyObject["position"] = start;
                    }
                    accumulated += read;
                    if (progress != null)
                    {
                        // The ten pieces run on separate threads and share one download object, so
                        // the RowCTR update is locked.
                        lock (download)
                        {
                            download.RowCTR += read;
                        }
                        if (config != null)
                            config.SetLocalDownloadState(download, progress, socket, true);
                    }
                }


                stream.Flush();
                stream.Close();
            }
            return StatusCode.Ok;
        }

        #endregion
    }
}
