/*
 * Downloads a title's content from the server channel and tracks progress in an
 * IDownloadStateInfoLocal, which is persisted through the configuration as work advances.
 * DownloadTitle first fetches and parses a shell that lists table sizes (via GetBookShell). While
 * LastTableId is EffectiveCodesCrossmap, it streams a database file to disk with byte-offset
 * resume. It then fills the Document table chunk by chunk through a content storage and verifies
 * the result. HandleArbitraryChunk and HandleRowRequest fetch single chunks or row sets with
 * retries and return them ProtoBuf-serialized. The remaining methods load per-title mapping tables
 * into a pipeline and query in-app purchase products and subscriptions.
 */
using System.Diagnostics;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.ComPipeline;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RALROZA.Presenters.Default
{
    public partial class SyncManager : ISyncManager
    {
        /// <summary>
        /// Fetches one range of rows for a table, verifies the MD5 checksum the server sent against
        /// the row bytes, advances the download counter, and returns the response serialized with
        /// ProtoBuf. Any failure, including a null response or a checksum mismatch, is caught and
        /// the request is repeated at once. Because the counter starts at 0 and only reaches 10
        /// after ten failures, there are up to eleven calls before the last exception is rethrown
        /// to the caller.
        /// </summary>
        public byte[] HandleArbitraryChunk(TableRef table, int start, int numberOfRows, Guid versionRef, ref IDownloadStateInfoLocal download,
    IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config)
        {
            IRequestChunkResponse resp = null;
            byte attempts = 0;
            while (true)
            {
                try
                {
                    StatCode status;
                    UserSessionStatusValues sessionStatus;
                    // The first range argument is start + numberOfRows and the second is 0 for the
                    // first chunk, otherwise start + 1. For example, start 200 with 100 rows
                    // passes 300 and 201.
                    resp = channel.ChunkRequest(channel.ProtocolId, versionRef, Session, start + numberOfRows,
                        Convert.ToInt32(start == 0 ? 0 : start + 1), table,
                        out status, out sessionStatus);
                    // A null response is turned into an exception so that it goes through the same
                    // retry path as transport errors.
                    if (resp == null)
                        throw new NullReferenceException("ChunkRequest failed.");

                    // The checksum covers the bytes stored under this table in every returned row,
                    // joined in row order. The server value must match this exact concatenation,
                    // or the chunk is treated as failed and requested again.
                    String check = PasswordHash.GetHashMD5(resp.Rows.ToList().SelectMany((x) => x[table].ToList()).ToArray());

                    if (resp.MD5Checksum != check)
                        throw new Exception($"CHUNK REQUEST CHECKSUM FAILURE. PROVIDED WAS {resp.MD5Checksum} CALCULATED WAS {check}.");

                    // The counter grows by the requested row count, not by the number of rows
                    // actually returned. With no configuration supplied, the state is updated in
                    // memory only and is not persisted or reported.
                    download.RowCTR += numberOfRows;
                    if (config != null)
                        config.SetLocalDownloadState(download, progress, socket, true);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The response is serialized as the concrete RequChR type, so ProtoBuf
                        // writes that contract's fields into the returned byte array.
                        Serializer.Serialize(ms, resp as RequChR);
                        return ms.ToArray();
                    }
                }
                catch (Exception exc)
                {
                    // Once ten retries have been used, the error is logged and the original
                    // exception is rethrown with its stack trace intact.
                    if (attempts >= 10)
                    {
                        logger.ErrorFormat("Error: Failed to get chunk in table {0} for start {1} getting {2} rows. This was attempt {3} of 10. Failing. Error message: {4}", table.ToString(), start, numberOfRows, attempts, exc.Message);
                        throw;
                    }
                    else
                    {
                        attempts++;
                        logger.WarnFormat("Warning: Failed to get chunk in table {0} for start {1} getting {2} rows. This was attempt {3} of 10. Error message: {4}", table.ToString(), start, numberOfRows, attempts, exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches specific rows by id and returns the response serialized with ProtoBuf. It shares
        /// the retry scheme of HandleArbitraryChunk: up to eleven calls, and the last exception is
        /// rethrown. Unlike HandleArbitraryChunk, it performs no checksum check, and it advances
        /// the counter by the number of rows actually returned.
        /// </summary>
        public byte[] HandleRowRequest(TableRef table, IEnumerable<int> rowIds, Guid versionRef, ref IDownloadStateInfoLocal download,
    IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config)
        {
            IRequestRowsResponse resp = null;
            byte attempts = 0;
            while (true)
            {
                try
                {
                    StatCode status;
                    UserSessionStatusValues sessionStatus;
                    resp = channel.RequestRows(channel.ProtocolId, versionRef, Session, rowIds,
                        table,
                        out status, out sessionStatus);
                    if (resp == null)
                        throw new NullReferenceException("ChunkRequest failed.");

                    // This Count() enumerates the returned rows. The same figure is what progress
                    // advances by, so an empty response moves nothing.
                    download.RowCTR += resp.Rows.Count();
                    if (config != null)
                        config.SetLocalDownloadState(download, progress, socket, true);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The response is serialized as the concrete RequRowsR contract.
                        Serializer.Serialize(ms, resp as RequRowsR);
                        return ms.ToArray();
                    }
                }
                catch (Exception exc)
                {
                    if (attempts >= 10)
                    {
                        // rowIds is enumerated again here for the log message, so it is read more
                        // than once across retries.
                        logger.ErrorFormat("Error: Failed to get chunk in table {0} for start {1} rows. This was attempt {2} of 10. Failing. Error message: {3}", table.ToString(), rowIds.Count(), attempts, exc.Message);
                        throw;
                    }
                    else
                    {
                        attempts++;
                        logger.WarnFormat("Warning: Failed to get chunk in table {0} for start {1} rows. This was attempt {2} of 10. Error message: {3}", table.ToString(), rowIds.Count(), attempts, exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Drives a full title download and returns a StatusCode describing how it ended; Paused
        /// and error codes leave the state resumable or deleted. The first step ensures a bookshell
        /// is present and reads the Document table's row count. Phase 2 runs only while LastTableId
        /// is EffectiveCodesCrossmap: it streams the database file to pathToDownload, counting
        /// bytes in RowCTR, and checks its MD5 hash. Customization then requests Document rows in
        /// chunks into a content storage and verifies it. Progress across both phases shares
        /// RowTotal, with roughly the last quarter of the file's byte size reserved for the
        /// document stage.
        /// </summary>
        public StatusCode DownloadTitle(ref IDownloadStateInfoLocal download, string pathToDownload, IConfiguration config, IFileManager mngr, IProgress<IDownloadStateInfoLocal> progress, ISocket socket)
        {
            long max_title_book_rows_estimate = 0;
            string hashMD5 = "";
            double bytesPerRow = 0;

            try
            {
                // The bookshell is fetched only when no instructions were saved earlier. A resumed
                // download reuses the stored bytes, so RowTotal set by GetBookShell is not
                // recomputed.
                logger.Info("Getting bookshell for title: " + config.VersionInfo[download.VersionId].VersionRef);
                //No instructions received previously. Get them.
                if (download.ServerByteInstructions == null || download.ServerByteInstructions.Length == 0)
                {
                    // GetBookShell fills download.RowTotal and ServerByteInstructions as side
                    // effects. A SubscriptionExpired result is reported to the caller as
                    // UserCanceled.
                    StatusCode bk_shellresp = GetBookShell(download, config.VersionInfo[download.VersionId].VersionRef);
                    if (bk_shellresp == StatusCode.SubscriptionExpired)
                        return StatusCode.UserCanceled; //Subscription expired. User must confirm subscription again on their dashboard to get a new one.
                    else if (bk_shellresp != StatusCode.OK)
                        return bk_shellresp;
                }

                //Deserialize bookshell
                ITableShell docshell = ((ITableShells)channel.SerializerTool.Deserialize(TableRef.BookShell, download.ServerByteInstructions))
                    .Infos.FirstOrDefault(x => x.TableId == TableRef.Document);
                // If the shell has no Document entry, the estimate stays 0, which later divides
                // into bytesPerRow.
                if (docshell != null)
                    max_title_book_rows_estimate = docshell.TableMax;

                // At this point max_title_book_rows_estimate holds a row count. Phase 2 may
                // rescale it into bytes further down.
                logger.Info("Bookshell acquired. Total doc rows: " + max_title_book_rows_estimate);
            }
            catch (WebException webex)
            {
                // Failures while obtaining or parsing the bookshell return before any file is
                // touched, and IsPaused is not set here.
                logger.Error("ERROR GETTING BOOKSHELL", webex);
                return StatusCode.NetworkError; //Global exc for entire StatusCode network group
            }
            catch (Exception exc)
            {
                logger.Error("ERROR GETTING BOOKSHELL", exc);
                return StatusCode.Error; //Unclassified general error
            }

            // Any other LastTableId value skips the file transfer and goes straight to
            // customization. That is how a download resumed after Phase 2 continues.
            if (download.LastTableId == TableRef.EffectiveCodesCrossmap)
            {
                #region Phase 2

                //We need a timer that starts now.
                Stopwatch DBWatch = new Stopwatch();
                // DBWatch times the whole file phase and is logged after the stream loop ends.
                DBWatch.Start();
                //Honor trailing byte populated by app close.
                if (download.RowCTR < 0)
                    download.RowCTR = 0;

                long actualLength;
                HttpWebResponse response;
                // During this phase RowCTR counts bytes already written to the file, so it doubles
                // as the resume offset for both the request and the file seek.
                long bytes_dl = download.RowCTR;
                long _dbCompressedByteCount = 0;
                FileMode openMode;
                try
                {
                    // A non-zero offset reopens the existing file to continue writing. Zero uses
                    // FileMode.Create, which truncates any leftover file.
                    if(bytes_dl != 0)
                    {
                        logger.Info("DOWNLOAD HAS BEEN RESUMED FOR TITLE " +
                                        config.VersionInfo[download.VersionId].VersionRef + "  BYTES READ SINCE LAST: " + download.RowCTR +
                                        "  TOTAL FILE SIZE: " + download.RowTotal);
                        openMode = FileMode.Open;
                    }
                    else
                    {
                        logger.Info("DOWNLOAD HAS BEEN STARTED FOR TITLE " +
                                        config.VersionInfo[download.VersionId].VersionRef + "  BYTES READ SINCE LAST: " + download.RowCTR +
                                        "  TOTAL FILE SIZE: " + download.RowTotal);
                        openMode = FileMode.Create;
                    }

                    logger.Info("Requesting File access.");
                    //Prepare a key to brigde this dl op with decompressing later.
                    String aKey;
                    // RequestKey yields both the key stored for later decryption of content and
                    // the MD5 hash that the finished file is compared with after the transfer.
                    StatusCode sc = RequestKey(config.VersionInfo[download.VersionId].VersionRef, out aKey, out hashMD5);
                    if (sc != StatusCode.OK)
                    {
                        // IsPaused is set on each early exit from here onward, so the saved state
                        // can be resumed later.
                        download.IsPaused = true;
                        return sc == StatusCode.SubscriptionExpired
                            ? StatusCode.UserCanceled
                            : sc; //Subscription expired. User must confirm subscription again on their dashboard to get a new one.
                    }

                    logger.Info("File access received. Getting download stream.");
                    // The key is stored against the version before streaming starts. The content
                    // storage opened during customization reads it back through config.IsA.
                    config.InsertA(download.VersionId, aKey);
                    //Get Response Stream and Calculate Byte Length For Progress Call
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // The current byte count is passed with the request. The code then treats the
                    // response body as the remainder of the file, as the next line shows.
                    response = channel.FileRequestDL(channel.ProtocolId, config.VersionInfo[download.VersionId].VersionRef, Session,
                0, bytes_dl, -1);
                    // The full file size is the remaining ContentLength plus bytes already on
                    // disk. For example, 3,000,000 left after 5,000,000 written gives 8,000,000.
                    _dbCompressedByteCount = (response?.ContentLength ?? 0) + bytes_dl;
                    // Since _dbCompressedByteCount equals ContentLength plus bytes_dl, the second
                    // condition reduces to ContentLength below zero. So only a null response or an
                    // unknown length deletes the saved state and the partial file.
                    if (response == null || response.ContentLength <= 0 && bytes_dl != _dbCompressedByteCount)
                    {
                        config.DeleteDownloadState(download.VersionId);
                        File.Delete(pathToDownload);
                        logger.Error("Database corrupted. Deleting....");
                        download.IsPaused = true;
                        return StatusCode.Error;
                    }
                    sw.Stop();
                    logger.Info($"Call to command FileRequestDL took {sw.ElapsedMilliseconds}");
                    logger.Info("Download stream received. Preparing read/write operations. Response length (ContentLength) (in bytes): " + response.ContentLength);
                }
                catch (WebException wexc)
                {
                    logger.Error("ERROR CREATING CONNECTION", wexc);
                    download.IsPaused = true;
                    // Connection failures pause the download without deleting anything, so the
                    // next call resumes from RowCTR.
                    return StatusCode.NetworkError; //Network timeout most likely                    
                }
                catch (Exception exc)
                {
                    logger.Error("ERROR CREATING CONNECTION", exc);
                    download.IsPaused = true;
                    return StatusCode.Error; //Unclassified general error
                }

                //Attempt to create download location for the title if it hasnt been made:
                FileStream fs0 = null;
                try
                {
                    // bytesPerRow spreads a quarter of the file size over the Document rows. For
                    // example, 8,000,000 bytes and 1,000 rows give 2,000.
                    bytesPerRow = _dbCompressedByteCount / (4.0 * max_title_book_rows_estimate);
                    download.ContentLength = _dbCompressedByteCount;
                    // Only a fresh start rescales the totals. A resumed download keeps the
                    // RowTotal and ContentLength saved earlier, and the estimate here still holds
                    // the row count.
                    if (bytes_dl == 0)
                    {
                        //Because last byte can be corrupt sometimes, (due app close) but 
                        //the instructions are still usable to truncate it, we use the trailing token (with padding)
                        //to calculate how many rows there are in the table minus the last read operation.
                        download.RowTotal = Convert.ToInt64(Math.Round(response.ContentLength + (max_title_book_rows_estimate * bytesPerRow)));
                        // From here on the estimate holds the 2,000,000 bytes reserved for the
                        // document stage rather than a row count.
                        max_title_book_rows_estimate = Convert.ToInt64(Math.Round((max_title_book_rows_estimate * bytesPerRow)));
                    }
                    // The directory is created first. Opening with FileMode.Open on a missing file
                    // throws FileNotFoundException, an IOException, so a resume whose file
                    // vanished ends with Error.
                    Directory.CreateDirectory(Directory.GetParent(pathToDownload).ToString());
                    fs0 = File.Open(pathToDownload, openMode);
                    fs0.Close();
                }
                catch (IOException)
                {
                    download.IsPaused = true;
                    return StatusCode.Error; //Unclassified io error --> Directory cannot be modified: File permissions
                }
                finally { if (fs0 != null) fs0.Close(); }

                FileStream fs1 = null;
                try
                {
                    // The file is reopened with the same mode. For a fresh start, Create truncates
                    // it again, which is harmless because it is still empty.
                    fs1 = new FileStream(pathToDownload, openMode);
                    DateTime downloadStartTime = DateTime.Now;

                    //Time Tool to take measurements for local performance
                    Stopwatch tstopwatch = new Stopwatch();
                    tstopwatch.Start();
                    // The 81,920-byte buffer matches the 80 × 1024 bytes asked of each Read call.
                    byte[] chunk = new byte[81920];
                    logger.Info("Getting response stream for download");

                    Stream responseStream = response.GetResponseStream();
                    int bytesRead = 0;
                    long then = 0;
                    const int BUCKETS = 100;
                    // barIncrements sets a debug log roughly every 1% of RowTotal. When RowTotal
                    // is below 100 it is 0, and every iteration logs.
                    long barIncrements = download.RowTotal / BUCKETS;

                    //Seek position is mandatory before we start. It could be starting a brand new download with the offset or continuing a closed one.
                    fs1.Seek(download.RowCTR, SeekOrigin.Begin);

                    //Setup Performance measurements
                    bool TAKE_MEASURES = false;
                    // With TAKE_MEASURES false, as it is here, none of the timing blocks run. When
                    // true, the averages below are logged once every 1,000 loop iterations.
                    long report_threshold_iteration_counts = 1000; //Every 1000 iterations, an avg request time is logged.
                    Stopwatch netPerformer = new Stopwatch();
                    StringBuilder netLog = new StringBuilder();
                    long netAccTimeCTR = 0;
                    StringBuilder saveLog = new StringBuilder();
                    long saveAccTimeCTR = 0;
                    StringBuilder stateLog = new StringBuilder();
                    long stateAccTimeCTR = 0;
                    int performance_iterations = 0;
                    long netBytesDownloaded = 0;

                    // Each pass reads one buffer, checks for the end of the stream or a pause,
                    // writes and flushes the bytes, then saves the state. So RowCTR never gets
                    // ahead of data flushed to the file.
                    while (true)
                    {
                        if (TAKE_MEASURES)
                        {
                            performance_iterations++;
                            netPerformer.Restart();
                        }

                        if (responseStream != null) bytesRead = responseStream.Read(chunk, 0, 80 * 1024);

                        if (TAKE_MEASURES)
                        {
                            var download_iteration_time = netPerformer.ElapsedMilliseconds;
                            netLog.AppendFormat("Download update, took in {0} bytes in {1} ms\n", bytesRead, download_iteration_time);
                            netAccTimeCTR += download_iteration_time;
                            netBytesDownloaded += bytesRead;
                        }
                        

                        // bytes_dl is advanced before the pause check, but RowCTR still holds the
                        // previous count until after the write below.
                        bytes_dl += bytesRead;
                        //If was a careful download op, end now and handle decompress later.
                        if (bytesRead == 0 && download.RowCTR == _dbCompressedByteCount)
                        {
                            logger.Info("Download completed, starting customization");
                            break;
                        }
                        else if (bytesRead == 0 && _dbCompressedByteCount != bytes_dl)
                        {
                            logger.Error("The server response was zero length. Exiting process.");
                            responseStream?.Close();
                            response.Close();
                            download.IsPaused = true;
                            return StatusCode.NetworkError; //Critical connection failure. Cannot continue without data.
                        }

                        if (download.IsPaused)
                        {
                            // The bytes just read are discarded unwritten. Because RowCTR still
                            // holds the previous count, subtracting bytesRead moves the resume
                            // point back by one further read's length, clamped at zero, and the
                            // next run overwrites from there.
                            download.RowCTR = download.RowCTR - bytesRead < 0 ? 0 : download.RowCTR - bytesRead;
                            logger.Info("Download for file " + config.VersionInfo[download.VersionId].VersionRef + " has been paused by the user. Saving state.");
                            response.GetResponseStream()?.Close();
                            response.Close();
                            fs1.Close();
                            download.IsPaused = true;
                            // The final argument false makes this save happen even when
                            // memoryOnlySaving is set for the per-chunk updates.
                            config.SetLocalDownloadState(download, progress, socket, false); //Save state regardless of memory strategy.
                            return StatusCode.Paused; //We are paused. No assumptions for user is canceled yet.
                        }

                        if (TAKE_MEASURES)
                            netPerformer.Restart();

                        fs1.Write(chunk, 0, bytesRead);
                        responseStream.Flush();
                        fs1.Flush();

                        if (TAKE_MEASURES)
                        {
                            var save_op_time = netPerformer.ElapsedMilliseconds;
                            saveLog.AppendFormat("Save update, took in {0} bytes in {1} ms\n", bytesRead, save_op_time);
                            saveAccTimeCTR += save_op_time;
                        }


                        // RowCTR is updated only after the write and flush, so a crash before this
                        // line replays the chunk on resume instead of skipping it.
                        download.RowCTR = bytes_dl;
                        if (TAKE_MEASURES)
                            netPerformer.Restart();

                        // memoryOnlySaving decides how the per-chunk state update is stored.
                        // Pauses and phase ends always pass false.
                        config.SetLocalDownloadState(download, progress, socket, memoryOnlySaving);

                        if (TAKE_MEASURES)
                        {
                            var state_op_time = netPerformer.ElapsedMilliseconds;
                            stateLog.AppendFormat("Save update, took in {0} bytes in {1} ms\n", bytesRead, state_op_time);
                            stateAccTimeCTR += state_op_time;
                        }

                        // then marks the next progress threshold. For example, RowTotal 10,000,000
                        // logs near each 100,000 bytes.
                        if (bytes_dl >= then)
                        {
                            then += barIncrements;
                            logger.Debug("Bytes written : " + bytes_dl + " out of Id total : " + download.RowTotal);
                        }

                        if (TAKE_MEASURES)
                        {
                            if (performance_iterations == report_threshold_iteration_counts)
                            {
                                logger.InfoFormat("This batch of {0} download rows took {1}ms for an average of {2}ms per pull to DOWNLOAD.", report_threshold_iteration_counts, netAccTimeCTR, netAccTimeCTR / report_threshold_iteration_counts);
                                logger.InfoFormat("This batch of {0} download rows took {1}ms for an average of {2}ms per pull to SAVE.", report_threshold_iteration_counts, saveAccTimeCTR, saveAccTimeCTR / report_threshold_iteration_counts);
                                logger.InfoFormat("This batch of {0} download rows took {1}ms for an average of {2}ms per pull to STATE.", report_threshold_iteration_counts, stateAccTimeCTR, stateAccTimeCTR / report_threshold_iteration_counts);
                                // These rates use integer arithmetic, with the divisor raised to 1
                                // to avoid division by zero. For example, 83,886,080 bytes over
                                // 10,000 ms gives 8,388 bytes per ms, then 7 after the scaling.
                                logger.InfoFormat("Average DOWNLOAD time for this batch is {0}", ((netBytesDownloaded / (netAccTimeCTR == 0 ? 1 : netAccTimeCTR) * 1000 / 1024 / 1024).ToString() + "Mb/s "));
                                logger.InfoFormat("Average SAVE time for this batch is {0}", ((netBytesDownloaded / (saveAccTimeCTR == 0 ? 1 : saveAccTimeCTR) * 1000 / 1024 / 1024).ToString() + "Mb/s "));
                                logger.InfoFormat("Average STATE time for this batch is {0}ms per batch", (stateAccTimeCTR / report_threshold_iteration_counts));
                                netLog = new StringBuilder();
                                netAccTimeCTR = 0;
                                saveLog = new StringBuilder();
                                saveAccTimeCTR = 0;
                                performance_iterations = 0;
                                netBytesDownloaded = 0;
                            }
                        }
                    }

                    // On a fresh start this compares with the file size. Continuing the example,
                    // 10,000,000 − 2,000,000 = 8,000,000.
                    if (bytes_dl == download.RowTotal - max_title_book_rows_estimate)
                    {
                        logger.Info("FILE DOWNLOAD COMPLETED " +
                                    "Start time: " + downloadStartTime.ToString("MM/dd/yyyy hh:mm:ss.fff")
                                    + " End time: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff")
                                    + " Elapsed Time: " + (DateTime.Now - downloadStartTime) +
                                    " Avg. Speed: " + (download.RowTotal / (DateTime.Now - downloadStartTime).TotalMilliseconds * 1000 / 1024 / 1024) + "Mb/s " +
                                    " Buffer used: 81 920 Bytes (80 Kb)."); //Print as debug if it was ok.
                    }

                    logger.Info("****************************************");
                    logger.Info("DOWNLOADING THE DB TOOK : " + DBWatch.ElapsedMilliseconds + " Closing streams and saving states.");
                    responseStream?.Close();
                    // RowCTR is pinned to the start of the document stage's share of progress
                    // before the phase switch is saved.
                    download.RowCTR = download.RowTotal - max_title_book_rows_estimate;
                    download.RowTotal = download.RowTotal; //Real amount used for prog percentage.
                    // Saving LastTableId as Document makes any later call skip Phase 2 and resume
                    // at customization, even if the hash check below then fails.
                    download.LastTableId = TableRef.Document;  //We only have left to process the document table.
                    config.SetLocalDownloadState(download, progress, socket, false); //Save state, regardless of memory strategy.
                    fs1.Close();

                    //Check the file integrity
                    String _hashMD5 = PasswordHash.GetHashMD5(pathToDownload);
                    //Compare hash to hash parsed when download started.
                    if (_hashMD5 != hashMD5)
                    {
                        config.DeleteDownloadState(download.VersionId);
                        File.Delete(pathToDownload);
                        logger.Error("Database corrupted. Deleting....");
                        download.IsPaused = true;
                        logger.ErrorFormat("Checksum missmatch detected. This may indicate issues with the network. Received checksum from SS was {0} and computed was {1}.", hashMD5, _hashMD5);
                        return StatusCode.Error;  //Critical connection failure. DB is corrupted, aborting.
                    }
                }
                catch (WebException wex)
                {
                    logger.Error("ERROR DOWNLOADING TITLE", wex);
                    download.IsPaused = true;
                    // The stream is closed inside its own try so that a failure on close does not
                    // replace the NetworkError result. The finally block below disposes it again.
                    try
                    {
                        if (fs1 != null)
                            fs1.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Error("Could not close streamer", e);
                    }
                    return StatusCode.NetworkError;  //Possible network failure
                }
                catch (Exception exc)
                {
                    logger.Error("ERROR DOWNLOADING TITLE", exc);
                    download.IsPaused = true;
                    try
                    {
                        if (fs1 != null)
                            fs1.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Error("Could not close streamer", e);
                    }
                    // Exceptions whose message contains "unreachable network" are mapped to
                    // NetworkError. All others become Error.
                    return exc.Message.Contains("unreachable network") ? StatusCode.NetworkError : StatusCode.Error;  //Possible network failure or unclasiffied error
                }
                finally
                {
                    fs1?.Dispose();
                }
                #endregion
            }

            /* Case document table: Customization */
            //Because we finished successfully download op, it means that the document table is still pending for customization.
            logger.Info("Preparing to download custom content.");
            try
            {
                // The partial download state is read back from the configuration, and its shell
                // and ContentLength set the row count and bytes-per-row for this stage.
                var sub_download = config.GetPartialDownload(download.VersionId);
                //Deserialize bookshell to get total doc rows
                ITableShell docshell = ((ITableShells)channel.SerializerTool.Deserialize(TableRef.BookShell, sub_download.ServerByteInstructions))
                    .Infos.FirstOrDefault(x => x.TableId == TableRef.Document);
                if (docshell != null)
                    max_title_book_rows_estimate = docshell.TableMax;

                // This uses the same formula as Phase 2, but the inputs come from the stored
                // state, so the ratio survives a restart of the process.
                bytesPerRow = sub_download.ContentLength / (4.0 * max_title_book_rows_estimate);


                logger.Info("Calculating resume point.");

                //Speculative point: If both represent the same place, then download completed the stream, but crashed 
                //right after the io stream was closed with the client.
                //Meaning sub_download.RowTotal - max_title_book_rows_estimate = sub_download.RowCTR.
                if (sub_download.RowTotal - (max_title_book_rows_estimate * bytesPerRow) == sub_download.RowCTR || sub_download.RowTotal - max_title_book_rows_estimate == sub_download.RowCTR)
                {
                    // In that case the Document rows start from 0, and overall progress is placed
                    // at the start of the document share.
                    sub_download.RowCTR = 0;
                    download.RowCTR = download.RowTotal - Convert.ToInt64(max_title_book_rows_estimate * bytesPerRow);
                }
                else
                {
                    // Otherwise the stage resumes after the last row range recorded as saved. For
                    // example, with LastCoveredRange 399 and 1,000 rows at 2,000 bytes per row,
                    // RowCTR becomes 400 and progress becomes RowTotal − 1,202,000.
                    sub_download.RowCTR = sub_download.LastCoveredRange + 1;
                    download.RowCTR = download.RowTotal - Convert.ToInt64((max_title_book_rows_estimate - sub_download.LastCoveredRange) * bytesPerRow);
                    if (sub_download.RowCTR < 0)
                        throw new Exception("Row counter was negative?");
                }
                // From here sub_download counts Document rows, and the loop below ends only when
                // RowCTR equals this row total exactly.
                sub_download.RowTotal = max_title_book_rows_estimate;

                logger.Info("Beginning download.");
                //We need a timer that starts now to time how long this customization took.
                Stopwatch DBWatch2 = new Stopwatch();
                DBWatch2.Start();

                // The storage is opened with the value from config.IsA and the title and version
                // references as strings. The same arguments reopen it later for the final check.
                var contentStorage = mngr.NewContentStorage(config.IsA(download.VersionId).Value, config.TitleInfo[config.VersionInfo[download.VersionId].TitleId].TitleRef.ToString(),
                    config.VersionInfo[download.VersionId].VersionRef.ToString());
                try
                {
                    //At each chunk sent from the server, we need to process into the FileManager.SaveChunk.
                    if (!contentStorage.CheckDatabaseIntegrity())
                    {
                        // A storage that fails its integrity check before any chunk is added is
                        // deleted, and Error is returned.
                        contentStorage.DeleteDatabase();
                        logger.Error("Database corrupted. Deleting....");
                        download.IsPaused = true;
                        return StatusCode.Error; //Critical connection failure. DB is corrupted, aborting.
                    }

                    // lastCovered tracks the row counter from the previous pass so that each
                    // chunk's progress increment covers only the new rows.
                    long lastCovered = download.LastCoveredRange;
                    //Until download op is successful, we will continue retrying downloads.
                    while (sub_download.RowCTR != sub_download.RowTotal)
                    {
                        // A pause is checked before each request, so at most the chunk in flight
                        // is lost. LastCoveredRange then points to the last range known to be
                        // saved.
                        if (download.IsPaused)
                        {
                            logger.Info(
                                "Paused detected from user during document table download. Saving state...");
                            //The last non-saved chunk transaction will not be saved in database, and 
                            //the client will be required to redownload that. LastCoveredRandge is LOCAL in this table only.
                            config.SetLocalDownloadState(download, progress, socket, false); //Save regardless of strategy
                            logger.Info("State saved.");
                            return
                                StatusCode.Paused; //We are paused. No assumptions for user is canceled yet.
                        }

                        //Request Chunk. No nested tasks should exist in this thread.. cant async or will be lost when pausing
                        config.SetLocalDownloadState(download, progress, socket, false); //Save regardless of strategy

                        StatusCode sc;
                        // HandleNextChunk returns the updated sub-state, including the new RowCTR
                        // and LastCoveredRange. An Error status is treated as a corrupted database
                        // and deletes the storage. Any other non-OK status only pauses the
                        // download.
                        sub_download = HandleNextChunk(sub_download, contentStorage, config.VersionInfo[download.VersionId].VersionRef, out sc);
                        if (sc != StatusCode.OK)
                        {
                            if (sc == StatusCode.Error)
                            {
                                contentStorage.DeleteDatabase();
                                logger.Error("Database corrupted. Deleting....");
                                download.IsPaused = true;
                                return StatusCode.Error; //Critical connection failure. DB is corrupted, aborting.
                            }
                            else
                            {
                                download.IsPaused = true;
                                return sc == StatusCode.SubscriptionExpired
                                            ? StatusCode.UserCanceled //Subscription expired. User must confirm subscription again on their dashboard to get a new one.
                                                : sc;
                            }
                        }

                        // Overall progress grows by the rows gained times bytesPerRow. For
                        // example, moving from 400 to 600 at 2,000 bytes per row adds 400,000.
                        download.RowCTR += Convert.ToInt64(Math.Round(((sub_download.RowCTR - lastCovered) * bytesPerRow)));
                        download.LastCoveredRange = sub_download.LastCoveredRange;
                        lastCovered = sub_download.RowCTR;
                        logger.Info("Chunk downloaded. Range covered: " + sub_download.LastCoveredRange + " Total Rows: " + sub_download.RowTotal + " Version: " + config.VersionInfo[download.VersionId].VersionRef);
                    }
                }
                finally
                {
                    // The storage is disposed on every exit from the loop, including pauses and
                    // errors, before it is reopened for the final check.
                    contentStorage?.Dispose();
                }

                logger.Info("Customizing THE DB TOOK : " + DBWatch2.ElapsedMilliseconds + " MILLISECONDS");
                DBWatch2.Stop();

                //Check database operation.
                using (var checkedStorage = mngr.NewContentStorage(config.IsA(download.VersionId).Value,
                config.TitleInfo[config.VersionInfo[download.VersionId].TitleId].TitleRef.ToString(),
                config.VersionInfo[download.VersionId].VersionRef.ToString()))
                {
                    // A fresh storage instance runs both the integrity check and the data check.
                    // Failing either deletes the database.
                    if (!checkedStorage.CheckDatabaseIntegrity() || !checkedStorage.CheckDatabaseData())
                    {
                        checkedStorage.DeleteDatabase();
                        logger.Error("Database corrupted. Deleting....");
                        download.IsPaused = true;
                        return StatusCode.Error; //Critical connection failure. DB is corrupted, aborting.
                    }
                }
            }
            catch (WebException wex)
            {
                logger.Error("CUSTOMIZING ERROR", wex);
                download.IsPaused = true;
                return StatusCode.NetworkError; //Possible network issue.                    
            }
            catch (Exception exc)
            {
                logger.Error("CUSTOMIZING ERROR", exc);
                // Any non-network error during customization deletes the whole version from the
                // configuration, so the next attempt starts over.
                config.DeleteVersion(download.VersionId);
                download.IsPaused = true;
                return StatusCode.Error; //Title is corrupt.
            }

            //Mark download as truly over.
            return StatusCode.OK;
        }


        /// <summary>
        /// Loads the two cross-reference tables for a title into the pipeline. Each table is
        /// skipped when it already has rows, unless overrideHasRows is true. The table is cleared
        /// before the response status is checked, so a failed or non-OK request leaves it empty.
        /// Rows are stored only when the payload deserializes as an IPanCollection.
        /// </summary>
        public void FetchTitleMappings(IComPipeLine com, Guid titleRef, bool overrideHasRows)
        {
            foreach (var table in new[] { TableRef.EffectiveCodesXref, TableRef.EffectivePhrasesXref })
            {
                if (com.TableHasRows(table) && !overrideHasRows)
                    continue;

                //Chunked table is empty. Take the pan table and make it chunk operations only on those.
                StatCode sc;
                UserSessionStatusValues uss;

                var stpW = new Stopwatch();
                stpW.Start();
                var rsResp = channel.PanTitleRequest(channel.ProtocolId, titleRef, Session, table,
                    out sc,
                    out uss);
                stpW.Stop();
                Log.InfoFormat("Pan titles request for titleRef {0} took {1} ms", titleRef, stpW.ElapsedMilliseconds);

                //Clear the table that supports pans if it's not stamped:
                com.ClearTable(table);

                if (rsResp != null && rsResp.Status == StatusCode.OK)
                {
                    if (channel.SerializerTool.Deserialize(table, rsResp.Data) is IPanCollection resp)
                        com.SetPanRows(table, resp.ToDictionary());
                }
            }
        }


        /// <summary>
        /// Requests the bookshell for a version and stores it in download.ServerByteInstructions.
        /// It also sets RowTotal to a size estimate built from the table row maxima, weighting
        /// EffectiveCodesCrossmap rows six times. For example, Document 1,000,
        /// EffectiveCodesCrossmap 500 and another table 200 give 1,000 + 3,000 + 200 = 4,200. On a
        /// non-OK status, nothing is stored and that status is returned.
        /// </summary>
        public StatusCode GetBookShell(IDownloadStateInfoLocal download, Guid versionRef)
        {  //Get the bookShell for this title:
            Stopwatch sw = new Stopwatch();
            sw.Start();
            IRequestBookResponse bookresp = channel.BookRequest(channel.ProtocolId, versionRef, Session, out StatCode statusCode,
                out UserSessionStatusValues sessionStatus);
            sw.Stop(); logger.Info($"Call to command BookRequest took {sw.ElapsedMilliseconds}");
            if (bookresp.Status != StatusCode.OK)
                return bookresp.Status;

            int bytes_estimate = ((ITableShells)channel.SerializerTool.Deserialize(TableRef.BookShell, bookresp.BookShell)).
                Infos.Sum(x => (x.TableId != TableRef.EffectiveCodesCrossmap ? x.TableMax : (x.TableMax * 6)));  //Estimate each row is a maximum of 4 utfs with an average of 8 bytes --> (64 bits)*x = 8
            download.RowTotal = bytes_estimate;
            download.ServerByteInstructions = bookresp.BookShell;
            return bookresp.Status;
        }

        /// <summary>
        /// Requests the in-app products for a publisher and language. The response is returned only
        /// when both the transport StatCode is Ok and the response Status is OK. Otherwise it
        /// returns null, with status holding the server's code. Any exception, including a null
        /// response failing at resp.Status, is logged and reported as NetworkError.
        /// </summary>
        public IRequestProductsResponse GetIAPProducts(Guid publisherRef, string language, out StatusCode status)
        {
            status = StatusCode.Unitialized;

            StatCode statusCode;
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var resp = channel.ProductsRequest(channel.ProtocolId, Session, publisherRef, language,
                out statusCode,
                out UserSessionStatusValues sessionStatus);
                sw.Stop(); logger.Info($"Call to command ProductsRequest took {sw.ElapsedMilliseconds}");
                status = resp.Status;
                // The server status is logged even when the transport status is not Ok, which is
                // why it is assigned before the checks.
                LogResponse("ProductsRequest", status);
                if (statusCode == StatCode.Ok)
                {
                    if (resp.Status == StatusCode.OK)
                        return resp;
                }

                return null;
            }
            catch (Exception exc)
            {
                logger.Error("ProductsRequest failed", exc);
                status = StatusCode.NetworkError;
                return null;
            }
        }

        /// <summary>
        /// Requests the subscriptions for a publisher and language, passing a token and the last
        /// update time. As with GetIAPProducts, the response is returned only when both status
        /// levels report success. serverTimestamp then carries the server's timestamp. On every
        /// other path it is DateTime.MinValue and the method returns null. Exceptions are reported
        /// as NetworkError.
        /// </summary>
        public IRequestSubscribedResponse GetIAPSubscriptions(Guid publisherRef, string language, string token, DateTime lastUpdate, out DateTime serverTimestamp, out StatusCode status)
        {
            status = StatusCode.Unitialized;
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var resp = channel.SubscribedRequest(channel.ProtocolId, Session, publisherRef, language,
                         token, lastUpdate, out StatCode statusCode,
                    out UserSessionStatusValues sessionStatus);
                sw.Stop(); logger.Info($"Call to command SubscribedRequest took {sw.ElapsedMilliseconds}");
                status = resp.Status;

                LogResponse("SubscribedRequest", status);
                if (statusCode == StatCode.Ok)
                {
                    if (resp.Status == StatusCode.OK)
                    {
                        serverTimestamp = resp.Timestamp;
                        return resp;
                    }
                }

                // The out parameter must be assigned on every path, so MinValue marks a missing
                // timestamp when the request did not fully succeed.
                serverTimestamp = DateTime.MinValue;
                return null;
            }
            catch (Exception exc)
            {
                logger.Error("SubscribedRequest failed", exc);
                serverTimestamp = DateTime.MinValue;
                status = StatusCode.NetworkError;
                return null;
            }
        }
    }
}
