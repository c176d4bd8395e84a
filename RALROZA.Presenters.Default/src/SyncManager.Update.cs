/*
 * Downloads a server version update into the local database in resumable stages and reports
 * progress as it goes. StartUpdate fetches a new key and the change instructions, then applies
 * deletions. It then applies batched inserts and modifications for every table except the title
 * table. After that it fully reloads the book table, the title mappings and the title table, and
 * finally rekeys the database. One weighted counter, download.RowCTR, is saved after each stage or
 * batch; on a later call, each stage compares that counter with its running start offset and skips
 * work already counted. TransactionReferenceRequest is a separate timed channel call that passes
 * back the server's response and status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.ComPipeline;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Default implementation of ISyncManager that handles synchronization between
    /// the local database and server through the ICommunicationChannel interface.
    /// </summary>
    public partial class SyncManager : ISyncManager
    {
        /// <inheritdoc />
        /// <summary>
        /// Starts the update process for downloading and applying updates to the local database.
        /// This method handles the complete update workflow including:
        /// 1. Getting update instructions from the server
        /// 2. Deleting, inserting, and updating rows in the correct order
        /// 3. Refreshing spine and header tables
        /// 4. Validating checksums for data integrity
        /// 5. Handling pause/resume functionality
        /// 
        /// The update process follows this sequence to maintain database integrity:
        /// - Delete operations first to remove obsolete data
        /// - Insert operations for new data
        /// - Update operations for modified existing data
        /// - Spine and header refresh for final consistency
        /// </summary>
        /// <param name="com">Communication pipeline for database operations</param>
        /// <param name="download">Download state information including version and progress tracking</param>
        /// <param name="config">Configuration settings for the application</param>
        /// <param name="status">Output parameter indicating the final status of the update operation</param>
        /// <param name="progress">The progress reporter, it structured for states, versions, and books</param>
        /// <param name="socket">Websocket to report progress to.</param>
        public void StartUpdate(IComPipeLine com, IDownloadStateInfoLocal download, IConfiguration config, out StatusCode status, IProgress<IDownloadStateInfoLocal> progress, ISocket socket)
        {
            // These receive the channel's out codes; statusCode is checked only after the spine
            // and header chunk requests.
            StatCode statusCode = default;
            UserSessionStatusValues sc = default;
            try
            {
                // Times the whole update for the statistics logged at the end.
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // A table ref outside the defined values, passed to Fetch as the table argument
                // for the delete step and for the insert and modification totals; per-table work
                // uses real table refs.
                const TableRef Doesnt_Exist = (TableRef)(-1);
                // FromVersion must parse as a Guid; a FormatException here reaches the general
                // catch, which deletes the local database and version.
                var localId = Guid.Parse(download.FromVersion);
                var serverId = config.VersionInfo[download.VersionId].VersionRef;
                logger.Info($"Starting update process from version {localId} to {serverId}");
                logger.Info("Getting update instructions from server.");
                // Failing to get the key throws WebException, which the first catch turns into
                // UPDATE_DATA_FETCH_FAILED without deleting anything; newKey is held for the rekey
                // at the end.
                if (RequestKey(config.VersionInfo[download.VersionId].VersionRef, out string newKey, out string expectedChecksum) != StatusCode.OK)
                {
                    throw new WebException("Could not fetch key for update.");
                }
                // Get the update collection for the book.
                var updateCollection = GetUpdateDataAndSetHashes(localId, serverId, out HashSet<int> OldTitleMappingRefs, out HashSet<int> OldMapRefs, out HashSet<int> oldCategories);
                logger.Info("Collection received. Checking if there are any missing Document updates withing Metadocument instructions.");
                logger.Info("Missing Document check complete. Proceeding to book request.");
                // A null collection returns UPDATE_DATA_FETCH_FAILED before any local change or
                // saved state.
                if (updateCollection == null)
                {
                    status = StatusCode.UPDATE_DATA_FETCH_FAILED;
                    return;
                }
                // Call Book Request to ensure book and RowRef
                var chRequestBookSw = new Stopwatch();
                chRequestBookSw.Start();
                // The response supplies the table shells used to size progress, and the VersionRef
                // used by the later chunk requests and the title lookup.
                var response = channel.BookRequest(channel.ProtocolId, serverId, Session, out statusCode, out sc);
                chRequestBookSw.Stop();
                logger.Info($"Call to command BookRequest took {chRequestBookSw.ElapsedMilliseconds}");
                logger.Info($"Book request for version {serverId} complete.");
                // A plain Exception rather than WebException, so the general catch deletes the
                // local database and the version entry.
                if (response.BookShell == null)
                {
                    throw new Exception("null data received");
                }
                logger.Info("Deserializing the bookshells for row request process and establishing row collection information.");
                // Serializing for reporting data
                var titlesInfos = (ITableShells)channel.SerializerTool.Deserialize(TableRef.BOOK_SHELLS, response.BookShell);
                // First throws if the shells have no BOOK_TABLE entry, which also ends in the
                // general catch.
                var bookShell = titlesInfos.Infos.Where(x => x.TableId == TableRef.BOOK_TABLE).First();
                // STEP 1: Calculate max from all tables
                int maxCalculated = updateCollection[UpdateAction.Deletion].Count()
                    + (updateCollection[UpdateAction.Insert].Count() - updateCollection.Fetch(UpdateAction.Insert, TableRef.TITLE_TABLE).Count()) * 10
                    + (updateCollection[UpdateAction.Modification].Count() - updateCollection.Fetch(UpdateAction.Modification, TableRef.TITLE_TABLE).Count()) * 10
                    + bookShell.TableMax
                    + titlesInfos.Infos.Where(x => x.TableId == TableRef.TITLE_TABLE).First().TableMax
                    + 100;
                // maxCalculated is in progress units. It counts 1 per deletion, 10 per inserted or
                // modified row outside the title table, 1 per book and title row from the shells,
                // and a flat 100 for title mappings. Example: 50 deletions, 120 inserts of which
                // 20 are titles, 30 modifications, book max 400 and title max 200 give 50 + 1000 +
                // 300 + 400 + 200 + 100 = 2050.
                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateCollection[UpdateAction.Deletion].Count()} DELETIONS.");
                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateCollection[UpdateAction.Insert].Count()} INSERTIONS.");
                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateCollection[UpdateAction.Modification].Count()} MODIFICATIONS.");
                // This total counts rows, with no ×10 weight and no 100 for mappings, so it
                // differs from the unit total stored in RowTotal.
                logger.Info($"Total instructions to be handled: {updateCollection[UpdateAction.Deletion].Count() + (updateCollection[UpdateAction.Insert].Count() - updateCollection.Fetch(UpdateAction.Insert, TableRef.TITLE_TABLE).Count()) + (updateCollection[UpdateAction.Modification].Count() - updateCollection.Fetch(UpdateAction.Modification, TableRef.TITLE_TABLE).Count()) + bookShell.TableMax + titlesInfos.Infos.Where(x => x.TableId == TableRef.TITLE_TABLE).First().TableMax} instructions");
                // STEP 2: Use the calculated max
                int max = ((maxCalculated / 200) > 300) ? (maxCalculated / 200) : 300;
                        // max is the batch size for each RequestRows call: maxCalculated / 200
                        // when that exceeds 300, else 300. For 2050 units, 2050 / 200 = 10, so
                        // batches hold 300 rows; the size grows only from 60200 units (60200 / 200
                        // = 301).
                        logger.Info($"Max request size has been set to {max} rows per request.");
        
                // Starts from the saved counter, so a resumed run skips each stage whose units it
                // already covers.
                var finalRowCTR = download.RowCTR;
                // RowTotal is rewritten on every call, resumed ones included, and the counter is
                // set to it on completion.
                download.RowTotal = maxCalculated;
                logger.Info("Commencing delete instruction process.");
                // Handle Deletes
                if (finalRowCTR < updateCollection.Fetch(UpdateAction.Deletion, Doesnt_Exist).Count())
                {
                    // Adds DeleteRows' return value to the counter; the delete step is skipped
                    // whole once the counter reaches the deletion count.
                    finalRowCTR += com.DeleteRows(updateCollection.Fetch(UpdateAction.Deletion, Doesnt_Exist));
                    logger.Info("Rows deleted successfully.");
                }
                else
                {
                    logger.Info("No rows to delete or resuming download already deleted rows.");
                }
                download.RowCTR = finalRowCTR;
                // Saves the counter after the delete step, so a later call started from this state
                // passes over it.
                config.SetLocalDownloadState(download, progress, socket, false);
                // Handle Inserts
                logger.Info("Commencing insert instruction process.");
                // Groups insert instructions by table; the foreach below handles one group at a
                // time.
                var updateLookups = updateCollection[UpdateAction.Insert].ToLookup(x => x.TableId, x => x);
                // deletedRowsToResume holds the counter value at which the current stage or table
                // begins; here, the end of the delete step.
                long deletedRowsToResume = updateCollection.Fetch(UpdateAction.Deletion, Doesnt_Exist).Count();
                // Insert stage size in units: 10 for each insert outside the title table.
                var totalRowsToResume = (updateCollection.Fetch(UpdateAction.Insert, Doesnt_Exist).Count() - updateCollection.Fetch(UpdateAction.Insert, TableRef.TITLE_TABLE).Count()) * 10;
                // Enter only if the counter has not yet reached the end of the insert stage.
                if (finalRowCTR < deletedRowsToResume + totalRowsToResume)
                {
                    logger.Info("Inserts need to be made.");
                    foreach (var tableGrouping in updateLookups)
                    {
                        // A pause between tables returns with the last saved counter, so a later
                        // call resumes from there.
                        if (download.IsPaused)
                        {
                            status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                            return;
                        }
                        // Title-table inserts are not requested here; the header step reloads that
                        // table whole.
                        if (tableGrouping.Key != TableRef.TITLE_TABLE)
                        {
                            logger.Info($"Commencing inserts for table {tableGrouping.Key}");
                            // Iterate through batches of items
                            List<int> itemsCollection = tableGrouping.Select(x => x.rowSourceId).ToList();
                            // Each row id of this table counts 10 units in the checks below.
                            var tableRowCount = itemsCollection.Count();
                            // Check if it was partially done previously.
                            if (finalRowCTR >= deletedRowsToResume + tableRowCount * 10)
                            {
                                logger.Info($"Table {tableGrouping.Key} has already been handled in a previous partial update. Skipping...");
                                deletedRowsToResume += tableRowCount * 10;
                                continue;
                            }
                            logger.Info($"Placing deletion and resumption caret for table {tableGrouping.Key} Starting insertion process...");
                            // Since in the sync process there are two pieces, delete and update, if it is paused in the erase state, skip to that point.
                            com.DeleteRows(updateCollection.Fetch(UpdateAction.Insert, tableGrouping.Key).Skip(Convert.ToInt32((finalRowCTR - deletedRowsToResume)/10)).Take(Convert.ToInt32((deletedRowsToResume/10) + tableRowCount - (finalRowCTR / 10))));
                            // i starts at the first uncounted row, 20 in the example above, and
                            // advances by the batch size.
                            for (var i = Convert.ToInt32((finalRowCTR - deletedRowsToResume) / 10); i < tableRowCount; i = i + max)
                            {
                                if (download.IsPaused)
                                {
                                    status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                                    return;
                                }
                                // allItemCollectionsToSend takes all items (or what is left of the items) and either sets them all or sets them to the max amount. 
                                // The array selection outside of the allItemCollections to send is the path to the table we are currently scoped to.
                                var allItemCollectionsToSend = itemsCollection.Skip(i).Take(Math.Min(tableRowCount - i, max)).ToList();
                                var requestedTable = tableGrouping.Key;
                                logger.Debug($"Requesting {allItemCollectionsToSend.Count()} rows for table {requestedTable.ToString()}");
                                // This stopwatch is not reset between retries, so each logged time
                                // is the total of all attempts so far.
                                Stopwatch chReqRowsSw = new Stopwatch();
                                int checksumCheck = 0;
                                // Up to 5 attempts in checksum verifica.
                                IRequestRowsResponse rows;
                                string checkSum;
                                do
                                {
                                    chReqRowsSw.Start();
                                    rows = channel.RequestRows(channel.ProtocolId, serverId, Session, allItemCollectionsToSend, requestedTable, out statusCode, out sc);
                                    chReqRowsSw.Stop();
                                    logger.Info($"Call to command RequestRows took {chReqRowsSw.ElapsedMilliseconds}");
                                    // The checksum is the MD5 of each returned row's bytes for
                                    // this table, joined in order; a null Rows hashes an empty
                                    // array. It must equal the server's ExpectedChecksum, and the
                                    // request is repeated up to five times until it does.
                                    checkSum = PasswordHash.GetHashMD5(rows.Rows?.ToList().SelectMany(x => x[requestedTable]).ToArray() ?? new byte[0]);
                                    checksumCheck++;
                                    if (rows.ExpectedChecksum != checkSum)
                                    {
                                        logger.ErrorFormat("CHUNK REQUEST CHECKSUM FAILURE. PROVIDED WAS {0} CALCULATED WAS {1}. THIS IS ATTEMPT {2}.", rows.ExpectedChecksum, checkSum, checksumCheck);
                                    }
                                }
                                while (rows.ExpectedChecksum != checkSum && checksumCheck < 5);
                                // After five mismatches the database is deleted, the download is
                                // marked paused, and the method returns without saving the
                                // counter.
                                if (rows.ExpectedChecksum != checkSum)
                                {
                                    status = StatusCode.Update_Checksum_Threshold_Exceeded;
                                    com.DeleteDatabase();
                                    logger.Error("Database corrupted. Deleting....");
                                    download.IsPaused = true;
                                    return;
                                }
                                // The attempt number shows how many requests this batch needed.
                                logger.InfoFormat("Chunk Success checksum {0} matched {1} on attempt {2}.", rows.ExpectedChecksum, checkSum, checksumCheck);
                                // A null Rows that passed the checksum is logged, yet the batch is
                                // still counted below.
                                if (rows.Rows != null)
                                {
                                    logger.Debug("Received " + rows.Rows.Count() + " from server for table " + requestedTable + " Inserting into database...");
                                    com.SetRows(requestedTable, rows.Rows);
                                    logger.Info("Inserted " + rows.Rows.Count() + " concrete rows to table " + requestedTable + " successfully. Saving progress of " + i +
                                        " rows of total " + tableRowCount + " for table.");
                                }
                                else
                                {
                                    logger.Error("Row response was null for previous request!");
                                }
                                var tableDownload = allItemCollectionsToSend.Count();
                                // Each requested id adds 10 units. Setting the offset to the new
                                // counter makes the next table's start index come out as zero.
                                finalRowCTR = finalRowCTR + (tableDownload * 10);
                                deletedRowsToResume = finalRowCTR;
                                download.RowCTR = finalRowCTR;
                                // Saves after every batch; this is the finest point from which a
                                // paused run resumes.
                                config.SetLocalDownloadState(download, progress, socket, false);
                            }
                        }
                    }
                }
                else
                {
                    logger.Info("Inserts have already been handled in a previous partial update. Skipping...");
                    // The offset moves past the insert stage so the later stages line up with the
                    // counter.
                    deletedRowsToResume += totalRowsToResume;
                }
                logger.Info("Commencing Update instruction process.");
                // Handle Updates
                updateLookups = updateCollection[UpdateAction.Modification].ToLookup(x => x.TableId, x => x);
                // Update stage size in units: 10 for each modification outside the title table.
                var totalRowsToUpdate = (updateCollection.Fetch(UpdateAction.Modification, Doesnt_Exist).Count() - updateCollection.Fetch(UpdateAction.Modification, TableRef.TITLE_TABLE).Count()) * 10;
                if (finalRowCTR < deletedRowsToResume + totalRowsToUpdate)
                {
                    logger.Info("Updates need to be made.");
                    foreach (var tableGrouping in updateLookups)
                    {
                        if (download.IsPaused)
                        {
                            status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                            return;
                        }
                        // Title-table modifications are likewise left to the header step.
                        if (tableGrouping.Key != TableRef.TITLE_TABLE)
                        {
                            logger.Info($"Commencing updates for table {tableGrouping.Key}");
                            // Iterate through batches of items
                            List<int> itemsCollection = tableGrouping.Select(x => x.rowSourceId).ToList();
                            var tableRowCount = itemsCollection.Count();
                            // Same skip rule as for inserts: a table the counter fully covers only
                            // moves the offset.
                            if (finalRowCTR >= deletedRowsToResume + tableRowCount * 10)
                            {
                                logger.Info($"Table {tableGrouping.Key} has already been handled in a previous partial update. Skipping...");
                                deletedRowsToResume += tableRowCount * 10;
                                continue;
                            }
                            // Resumes at the first row this table has not yet counted.
                            for (var i = Convert.ToInt32((finalRowCTR - deletedRowsToResume) / 10); i < tableRowCount; i = i + max)
                            {
                                if (download.IsPaused)
                                {
                                    status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                                    return;
                                }
                                // allItemCollectionsToSend takes all items (or what is left of the items) and either sets them all or sets them to the max amount. 
                                // The array selection outside of the allItemCollections to send is the path to the table we are currently scoped to.
                                var allItemCollectionsToSend = itemsCollection.Skip(i).Take(Math.Min(tableRowCount - i, max)).ToList();
                                var requestedTable = tableGrouping.Key;
                                logger.Debug($"Requesting {allItemCollectionsToSend.Count()} rows for table {requestedTable.ToString()}");
                                Stopwatch chRequestRowsSw = new Stopwatch();
                                int checksumCheck = 0;
                                // Up to 5 attempts in checksum verifica.
                                IRequestRowsResponse rows;
                                string checkSum;
                                do
                                {
                                    chRequestRowsSw.Start();
                                    rows = channel.RequestRows(channel.ProtocolId, serverId, Session, allItemCollectionsToSend, requestedTable, out statusCode, out sc);
                                    chRequestRowsSw.Stop();
                                    logger.Info($"Call to command RequestRows took {chRequestRowsSw.ElapsedMilliseconds}");
                                    checkSum = PasswordHash.GetHashMD5(rows.Rows?.ToList().SelectMany(x => x[requestedTable]).ToArray() ?? new byte[0]);
                                    checksumCheck++;
                                    if (rows.ExpectedChecksum != checkSum)
                                    {
                                        logger.ErrorFormat("CHUNK REQUEST CHECKSUM FAILURE. PROVIDED WAS {0} CALCULATED WAS {1}. THIS IS ATTEMPT {2}.", rows.ExpectedChecksum, checkSum, checksumCheck);
                                    }
                                }
                                while (rows.ExpectedChecksum != checkSum && checksumCheck < 5);
                                
                                // Same five-attempt rule as inserts: the database is deleted and
                                // the method returns.
                                if (rows.ExpectedChecksum != checkSum)
                                {
                                    status = StatusCode.Update_Checksum_Threshold_Exceeded;
                                    com.DeleteDatabase();
                                    logger.Error("Database corrupted. Deleting....");
                                    download.IsPaused = true;
                                    return;
                                }
                                logger.InfoFormat("Chunk Success checksum {0} matched {1} on attempt {2}.", rows.ExpectedChecksum, checkSum, checksumCheck);
                                if (rows.Rows != null)
                                {
                                    logger.Debug("Received " + rows.Rows.Count() + " from server for table " + requestedTable + " Updating database...");
                                    com.UpdateRows(requestedTable, rows.Rows);
                                    logger.Info("Updated " + rows.Rows.Count() + " concrete rows to table " + requestedTable + " successfully. Saving progress of " + i + " rows of total " + tableRowCount + " for table.");
                                }
                                else
                                {
                                    logger.Error("Row response was null for previous request!");
                                }
                                var tableDownload = allItemCollectionsToSend.Count();
                                finalRowCTR = finalRowCTR + (tableDownload * 10);
                                // Same accounting as inserts: 10 units per id, the offset reset to
                                // the counter, then a saved checkpoint.
                                deletedRowsToResume = finalRowCTR;
                                download.RowCTR = finalRowCTR;
                                config.SetLocalDownloadState(download, progress, socket, false);
                            }
                        }
                    }
                }
                else
                {
                    logger.Info("Updated have already been handled in a previous partial update. Skipping...");
                    // Keeps the offset aligned when the update stage was already finished.
                    deletedRowsToResume += totalRowsToUpdate;
                }

                logger.Info("Clearing last positions and reinserting...");
                // Runs on every call, resumed ones included, before the first pause check.
                com.ClearLastPositions();

                // PAUSE CHECK 1
                if (download.IsPaused)
                {
                    // A pause here saves a counter that already includes the insert and update
                    // stages, and returns PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE.
                    download.RowCTR = finalRowCTR;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                    return;
                }

                // GC Attempt
                GC.Collect();

                // Update Spines
                // Spines are cleared by scheme, so no previous rows will remain.
                // Clearing helps prevent primary key conflicts.
                if (finalRowCTR < deletedRowsToResume + bookShell.TableMax)
                {
                    // The spine step counts 1 unit per book-table row from the shell.
                    logger.Info($"Beggining Spine refresh. Total rows: {bookShell.TableMax}");
                    Stopwatch chReqSpineSw = new Stopwatch();
                    chReqSpineSw.Start();
                    // Requests all TableMax book rows in one chunk for the version the book
                    // request returned; a non-success code throws WebException, so the local data
                    // is kept.
                    var spineResponse = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, bookShell.TableMax, 1, bookShell.TableId, out statusCode, out sc);
                    chReqSpineSw.Stop();
                    logger.Info($"Call to command ChunkRequest took {chReqSpineSw.ElapsedMilliseconds}");
                    if (statusCode != StatCode.SUCCESS) throw new WebException("Fail to get data.");
                    // The table is cleared only after the rows arrive, so a failed request leaves
                    // the old rows in place.
                    com.ClearTable(TableRef.BOOK_TABLE);
                    com.SetRows(TableRef.BOOK_TABLE, spineResponse.Rows);
                    finalRowCTR += bookShell.TableMax;
                    deletedRowsToResume += bookShell.TableMax;
                    download.RowCTR = finalRowCTR;
                    // Checkpoint after the spine step, with both counter and offset advanced by
                    // TableMax.
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"Spine refresh already completed. Total rows: {bookShell.TableMax}. Skipping...");
                    // Keeps the offset aligned when a previous run already reloaded the spine.
                    deletedRowsToResume += bookShell.TableMax;
                }

                // PAUSE CHECK 2
                if (download.IsPaused)
                {
                    // A pause here keeps the spine reload; a later call resumes at the title
                    // mappings.
                    download.RowCTR = finalRowCTR;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                    return;
                }
                // GC Attempt
                GC.Collect();

                // We take care of Titlemap individually
                if (finalRowCTR < deletedRowsToResume + 100)
                {
                    // Title mappings count a flat 100 units, matching the 100 added into
                    // maxCalculated.
                    logger.Info($"Beggining mapping refresh. Total rows: {100}");
                    // The title ref comes from the version entry whose VersionRef equals the book
                    // response's version, then from that entry's title.
                    FetchTitleMappings(com, config.TitleInfo[config.VersionInfo.Where(x => x.Value.VersionRef == response.VersionRef).FirstOrDefault().Value.TitleId].TitleRef, true);
                    finalRowCTR += 100;
                    deletedRowsToResume += 100;
                    download.RowCTR = finalRowCTR;
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"mapping refresh already completed. Total rows: {100}. Skipping...");
                    // Keeps the offset aligned when the mappings were already reloaded.
                    deletedRowsToResume += 100;
                }

                // Load Fresh bookshell
                bookShell = titlesInfos.Infos.Where(x => x.TableId == TableRef.TITLE_TABLE).First();

                // PAUSE CHECK 3
                if (download.IsPaused)
                {
                    // A pause here saves a counter that includes the mapping step.
                    download.RowCTR = finalRowCTR;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    status = StatusCode.PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE;
                    return;
                }

                // Update Headers
                // Clearing helps prevent primary key conflicts.
                if (finalRowCTR < deletedRowsToResume + bookShell.TableMax)
                {
                    // The header step follows the spine pattern for TITLE_TABLE, whose shell was
                    // reloaded into bookShell.
                    logger.Info($"Beggining Header refresh. Total rows: {bookShell.TableMax}");
                    Stopwatch chReqHeaderSw = new Stopwatch();
                    chReqHeaderSw.Start();
                    // The same single-chunk request, here for the title table; failure throws
                    // WebException before any clearing.
                    var spineResponse = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, bookShell.TableMax, 1, bookShell.TableId, out statusCode, out sc);
                    chReqHeaderSw.Stop();
                    logger.Info($"Call to command ChunkRequest took {chReqHeaderSw.ElapsedMilliseconds}");
                    if (statusCode != StatCode.SUCCESS) throw new WebException("Fail to get data.");
                    // As with the spine, the table is cleared only once the new rows are in hand.
                    com.ClearTable(TableRef.TITLE_TABLE);
                    com.SetRows(TableRef.TITLE_TABLE, spineResponse.Rows);

                    // 10% -- within 90%
                    download.RowCTR = (int)Math.Floor((finalRowCTR + bookShell.TableMax) * 0.90);
                    // Saves 90% of the counter plus the title rows, leaving the rest for the
                    // rekey; finalRowCTR itself is not advanced. Example: counter 1850 with 200
                    // title rows saves floor(2050 × 0.90) = 1845.
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"Header refresh already completed. Total rows: {bookShell.TableMax}. Skipping...");
                }

                // Rekey the database. This part (10%) is done no matter what happens.
                // We need to ensure that any deleted rows in our scheme are incorporated through rekeying.
                com.RekeyDatabse(newKey, config.GetA(config.VersionInfo.First(x => x.Value.VersionRef == Guid.Parse(download.FromVersion)).Key).b);
                // After rekeying with newKey, the stored entry for this VersionId is replaced with
                // it; the second rekey argument is read via the version whose VersionRef equals
                // FromVersion.
                config.DeleteA(download.VersionId);
                config.InsertA(download.VersionId, newKey);

                // Done
                download.RowCTR = download.RowTotal;
                // On completion the counter is set to RowTotal, whatever it was.
                download.DownloadType = DownloadType.Completed;
                // This final save carries the Completed type along with the full counter.
                config.SetLocalDownloadState(download, progress, socket, false);

                logger.Info("Update completed. Outputting statistics...");

                stopWatch.Stop();

                // Logs the minutes, seconds and milliseconds components of the elapsed TimeSpan,
                // so whole hours are not shown.
                logger.InfoFormat("for Book, elapsed time, {0} minutes, {1} seconds, {2} milliseconds",
                    stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds);

                // OK is set only after every stage and the rekey have run.
                status = StatusCode.OK;
                return;
            }
            catch (WebException exception)
            {
                logger.Error(string.Format("Failure to Download update for book given: {0}", exception.Message), exception);
                // WebException is caught first because it also derives from Exception; key or
                // chunk-request failures leave the local database and saved state as they were.
                status = StatusCode.UPDATE_DATA_FETCH_FAILED;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Failure to Download update for book given: {0}", ex.Message), ex);
                // Any other exception, such as a null book shell, a bad FromVersion or a missing
                // table shell, is reported with this status, and the database and version entry
                // are deleted.
                status = StatusCode.Update_Checksum_Threshold_Exceeded;
                try
                {
                    // Delete Database.
                    com.DeleteDatabase();
                    config.DeleteVersion(download.VersionId);
                }
                catch (Exception cleanupException)
                {
                    // A failed cleanup is only logged; the status set above stands and nothing is
                    // rethrown.
                    logger.Fatal("Could not delete database after failure.", cleanupException);
                }
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Requests a transaction reference from the server for a specific publisher and store.
        /// This method establishes the publisher context by making a request to the server
        /// and returns the response containing the publisher organization reference (OrgRef).
        /// </summary>
        /// <param name="publsherRef">Organizational Id for the publisher</param>
        /// <param name="storeId">The store Id for the Ralroza Store.</param>
        /// <param name="productCode">The code to control security levels.</param>
        /// <param name="status">Output parameter indicating the status of the operation</param>
        /// <returns>IRequestTransactionRefResponse or null if request fails</returns>
        public IRequestTransactionRefResponse TransactionReferenceRequest(Guid publsherRef, int storeId, string productCode, out StatusCode status)
        {
            // OK is overwritten by the response's Status on success, or by
            // UPDATE_DATA_FETCH_FAILED on any exception.
            status = StatusCode.OK;
            StatCode statusCode = default;
            UserSessionStatusValues sessionStatus = default;
            try
            {
                // Times the channel call alone for the log line.
                Stopwatch transactionReferenceRequestSw = new Stopwatch();
                transactionReferenceRequestSw.Start();
                // The channel's out codes are not consulted; only the response's own Status is
                // passed back.
                var transactionReferenceResponse = channel.TransactionReferenceRequest(channel.ProtocolId, Session, storeId, publsherRef, productCode, out statusCode, out sessionStatus);
                transactionReferenceRequestSw.Stop();
                logger.Info($"Call to command TransactionReferenceRequest took {transactionReferenceRequestSw.ElapsedMilliseconds}");
                // A null response throws here and is caught below, so the caller gets null with
                // UPDATE_DATA_FETCH_FAILED.
                status = transactionReferenceResponse.Status;
                return transactionReferenceResponse;
            }
            catch (Exception e)
            {
                logger.Error("Transaction Reference Request failed", e);
                status = StatusCode.UPDATE_DATA_FETCH_FAILED;
            }
            // Reached only through the catch block.
            return null;
        }
    }
}
