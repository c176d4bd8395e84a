/*
 * Applies an incremental server update to a local book database, moving it from the version
 * recorded in the download state to a target version. It fetches the key, the update instructions
 * and the table shells, then works through fixed stages: deletes, inserts, updates, a full spine
 * reload, title mappings and a header reload. A weighted row counter runs through all the stages
 * and is saved in the download state. A resumed call compares that counter with each stage's
 * cumulative offset and skips stages already done. A failure while fetching the spine or header
 * chunks returns a request failure and leaves the data in place, while most other exceptions
 * delete the local database and the version entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.ComPipeline;
using RALROZA.Utility.Enums;
using RalrozaCommon = RALROZA.Common;

namespace RALROZA.Presenters.Default
{
    public partial class SyncManager : ISyncManager
    {

        /// <summary>
        /// Returns SUCCESS, CANCELLED when the download is paused between stages,
        /// TOO_MANY_INSTRUCTIONS above the weighted limit, or REQUEST_FAILURE/FAILTOGET on errors;
        /// progress, socket and config are passed to every state save and stitch call.
        /// </summary>
        public async Task<StatusCode> SyncBook(IProgress<IDownloadStateInfoLocal> progress, ISocket socket, IConfiguration config, IDownloadStateInfoLocal download, string targetFolder, IComPipeLine com, IFileManager fmngr = null)
        {
            try
            {
                // Output slots for every channel call, including the ones made inside the parallel
                // chunk tasks.
                StatCode errCode;
                UserSessionStatusValues status;
                Stopwatch updateStopWatch = new Stopwatch();
                updateStopWatch.Start();
                TableRef tableFilter = (TableRef)(-1);
                // Guid.Parse throws on a malformed FromVersion, which lands in the general catch
                // and deletes the database.
                var versionFrom = Guid.Parse(download.FromVersion);
                var newBookRef = config.VersionInfo[download.VersionId].VersionRef;
                logger.Info($"Starting update process from version {versionFrom.ToString()} to {newBookRef.ToString()}");
                logger.Info("Getting update instructions from server.");
                string key;
                string fileName;
                // The key is fetched before any data changes because it is only applied at the
                // very end, when the database is rekeyed; a failure here throws into the general
                // catch.
                if (RequestKey(config.VersionInfo[download.VersionId].VersionRef, out key, out fileName) != StatusCode.SUCCESS)
                    throw new Exception("Could not fetch key for update.");
                // The returned collection is indexed by UpdateAction and also filtered per table
                // through Fetch; a null result returns REQUEST_FAILURE before any data is touched.
                var updateInstructions = GetUpdateDataAndSetHashes(versionFrom, newBookRef, out HashSet<int> docPieces, out HashSet<int> identPieces, out HashSet<int> sameDocPieces);

                logger.Info("Collection received. Checking if there are any missing Document updates withing Metadocument instructions.");
                logger.Info("Missing Document check complete. Proceeding to book request.");

                if (updateInstructions == null)
                    return StatusCode.REQUEST_FAILURE;

                Stopwatch booksStopWatch = new Stopwatch();
                booksStopWatch.Start();
                // The book request gives the serialized table shells and the VersionRef used for
                // every later chunk request.
                var response = channel.BookRequest(channel.ProtocolId, newBookRef, Session, out errCode, out status);
                booksStopWatch.Stop();
                logger.Info($"Call to command BookRequest took {booksStopWatch.ElapsedMilliseconds}");
                logger.Info($"Book request for version {newBookRef.ToString()} complete.");
                // A null response itself would throw a NullReferenceException here, which also
                // goes to the general catch.
                if (response.BookShell == null) { throw new Exception("null data received"); }

                //Deserialize received bookshelves
                logger.Info($"Deserializing the bookshells for row request process and establishing row collection information.");

                ITableShells ts = (ITableShells)channel.SerializerTool.Deserialize(TableRef.BOOK, response.BookShell);

                // First() throws if the shells have no Spine entry; the same holds for the HEADER
                // lookups below.
                var spineTable = ts.Infos.Where(x => x.TableId == TableRef.Spine).First();

                // Weighted total for progress: one per delete, ten per non-header insert or
                // update, the full spine and header row counts, plus 100 for the title mappings.
                // Example: 5 deletes, 20 inserts (2 header), 10 updates, spine 1000, header 50
                // gives 5 + 180 + 100 + 1000 + 50 + 100 = 1435.
                int TOTAL_UPDATES = updateInstructions[UpdateAction.Delete].Count() + ((updateInstructions[UpdateAction.Insert].Count() - updateInstructions.Fetch(UpdateAction.Insert, TableRef.HEADER).Count()) * 10) +
                    ((updateInstructions[UpdateAction.Update].Count() - updateInstructions.Fetch(UpdateAction.Update, TableRef.HEADER).Count()) * 10) +
                    spineTable.TableMax + ts.Infos.Where(x => x.TableId == TableRef.HEADER).First().TableMax + 100;

                // Totals above 100000 are refused before anything is deleted.
                if (TOTAL_UPDATES > 100000)
                    return StatusCode.TOO_MANY_INSTRUCTIONS;

                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateInstructions[UpdateAction.Delete].Count()} DELETIONS.");
                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateInstructions[UpdateAction.Insert].Count()} INSERTIONS.");
                logger.Info($"UPDATE INSTRUCTIONS CONTAIN {updateInstructions[UpdateAction.Update].Count()} MODIFICATIONS.");
                // Unweighted count of the same work, used only for the log line.
                int instructionCount = updateInstructions[UpdateAction.Delete].Count() + (updateInstructions[UpdateAction.Insert].Count() - updateInstructions.Fetch(UpdateAction.Insert, TableRef.HEADER).Count()) +
                    (updateInstructions[UpdateAction.Update].Count() - updateInstructions.Fetch(UpdateAction.Update, TableRef.HEADER).Count()) +
                    spineTable.TableMax + ts.Infos.Where(x => x.TableId == TableRef.HEADER).First().TableMax;
                logger.Info("Total instructions to be handled: " + instructionCount + " instructions");

                // One two-hundredth of the total, but never less than 300; 1435 gives 7, so 300 is
                // used, while 80000 gives 400.
                int MAX_REQUEST_SIZE = TOTAL_UPDATES / 200 > 300 ? TOTAL_UPDATES / 200 : 300;
                logger.Info($"Max request size has been set to {MAX_REQUEST_SIZE} rows per request.");
                // RC is the resume position saved by an earlier run, zero on a fresh download.
                // beforeInserts below holds the cumulative offset of the stages already passed,
                // and each stage runs only while RC is below its end offset.
                long RC = download.RowCTR;
                download.RowTotal = TOTAL_UPDATES;

                logger.Info($"Commencing delete instruction process.");
                // Deletes occupy the first offsets, one per instruction, so a counter at or past
                // the delete count means they were already applied.
                if (RC < updateInstructions.Fetch(UpdateAction.Delete, tableFilter).Count())
                {
                    // RC grows by the count DeleteRows returns, not by the instruction count.
                    RC += com.DeleteRows(updateInstructions.Fetch(UpdateAction.Delete, tableFilter));
                    logger.Info($"Rows deleted successfully.");
                }
                else
                    logger.Info($"No rows to delete or resuming download already deleted rows.");

                download.RowCTR = RC;
                // Saving the counter straight after the deletes means a resumed run reading RowCTR
                // sees them as done.
                config.SetLocalDownloadState(download, progress, socket, false);
                logger.Info("Commencing insert instruction process.");

                // Insert instructions grouped by table, so each table is fetched, written and
                // stitched as its own unit.
                var insertWork = updateInstructions[RALROZA.Common.UpdateAction.Insert].ToLookup(x => x.TableId, x => x);

                // Offset where the insert stage starts (the delete count); afterInserts is the
                // weighted width of the insert stage.
                long beforeInserts = updateInstructions.Fetch(UpdateAction.Delete, tableFilter).Count();
                int afterInserts = (updateInstructions.Fetch(UpdateAction.Insert, tableFilter).Count() - updateInstructions.Fetch(UpdateAction.Insert, TableRef.HEADER).Count()) * 10;

                // Upper limit of row ids each task collects for one chunk request.
                int PIECES_PER_PASS = 50;
                if (RC < beforeInserts + afterInserts)
                {
                    logger.Info("Inserts need to be made.");
                    foreach (var tablework in insertWork)
                    {
                        //Check if user cancelled the download
                        if (download.IsPaused)
                            return StatusCode.CANCELLED;

                        // HEADER instructions are skipped here because the header table is
                        // reloaded whole later.
                        if (tablework.Key != TableRef.HEADER)
                        {
                            logger.Info($"Commencing inserts for table {tablework.Key.ToString()}");
                            var pieces = tablework.Select(x => x.rowSourceId).ToList();
                            // Per-table resume check: with 5 deletes and a table of 3 pieces the
                            // table ends at offset 35, so a saved counter of 40 skips it and moves
                            // the offset to 35.
                            if (RC >= beforeInserts + (pieces.Count() * 10))
                            {
                                logger.Info("Table " + tablework.Key.ToString() + " has already been handled in a previous partial update. Skipping...");
                                beforeInserts += pieces.Count() * 10;
                                continue;
                            }
                            //Inserts
                            var PARTITIONS = 10;
                            var TASKS = new List<Task>();
                            var pieceBag = new ConcurrentBag<int>(pieces);
                            // One GUID per piece is enough, since every pass consumes at least one
                            // piece and so there are never more passes than pieces.
                            var IDENTS = new ConcurrentBag<Guid>(Enumerable.Range(0, pieces.Count()).Select(x => Guid.NewGuid()));
                            var USED = new ConcurrentBag<Guid>();

                            for (int p = 0; p < PARTITIONS - 1; p++)
                            {
                                // Each worker takes up to PIECES_PER_PASS ids from the shared bag,
                                // fetches them, writes the result to a file and repeats until the
                                // bag is empty.
                                TASKS.Add(Task.Run(() =>
                                {
                                    var pieces = new List<int>();
                                    while (pieces.Count < PIECES_PER_PASS && pieceBag.TryTake(out int piece))
                                    {
                                        pieces.Add(piece);
                                    }

                                    while (pieces.Count > 0)
                                    {
                                        //Fetch
                                        Stopwatch chunkStopwatch = new Stopwatch();
                                        chunkStopwatch.Start();
                                        // The request bounds are the first collected id as the
                                        // lower bound and that id plus the batch size minus one as
                                        // the upper bound.
                                        var pieceShell = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, pieces.First() + pieces.Count - 1, pieces.First(), tablework.Key, out errCode, out status);
                                        chunkStopwatch.Stop();
                                        logger.Info($"Call to command ChunkRequest took {chunkStopwatch.ElapsedMilliseconds}");
                                        if (errCode != StatCode.SUCCESS)
                                        {
                                            logger.Error($"Failed to get data for work piece {pieces.First()} with a max count of {pieces.Count}.");
                                            // An exception thrown in a worker comes out at the
                                            // WhenAll await and reaches the general catch, which
                                            // deletes the database.
                                            throw new Exception("Fail to get data.");
                                        }

                                        IDENTS.TryTake(out Guid ident);
                                        // Each processed batch goes to its own file named after a
                                        // GUID, so concurrent workers never write to the same
                                        // path.
                                        File.WriteAllBytes(targetFolder + "/" + ident + ".dat",
                                            com.ExecuteLazyUpdate(tablework.Key,
                                            pieceShell.Rows,
                                            pieces.Count(),
                                            ts.Infos.FirstOrDefault(x => x.TableId == tablework.Key)));
                                        // USED records exactly the files written, which are the
                                        // ones the stitch step reads back.
                                        USED.Add(ident);
                                        pieces.Clear();
                                        while (pieces.Count < PIECES_PER_PASS && pieceBag.TryTake(out int piece))
                                        {
                                            pieces.Add(piece);
                                        }
                                    }
                                }));
                            }
                            // Stitching waits until every worker of this table has finished.
                            await Task.WhenAll(TASKS);
                            StitchInsertion(targetFolder, USED, fmngr, download, progress, socket, config);
                        }
                    }//For each insert workpieces
                }
                else
                {
                    logger.Info("Inserts have already been handled in a previous partial update. Skipping...");
                    // When the whole insert stage is skipped its width is still added, so the
                    // later offsets line up with the first run.
                    beforeInserts += afterInserts;
                }
                logger.Info("Commencing Update instruction process.");
                var updateWork = updateInstructions[UpdateAction.Update].ToLookup(x => x.TableId, x => x);
                // afterInserts is reused as the weighted width of the update stage, again ten per
                // non-header instruction.
                afterInserts = (updateInstructions.Fetch(UpdateAction.Update, tableFilter).Count() - updateInstructions.Fetch(UpdateAction.Update, TableRef.HEADER).Count()) * 10;
                if (RC < beforeInserts + afterInserts)
                {
                    logger.Info("Updates need to be made.");
                    foreach (var tablework in updateWork)
                    {
                        //Check if user cancelled the download
                        if (download.IsPaused)
                            return StatusCode.CANCELLED;

                        if (tablework.Key != TableRef.HEADER)
                        {
                            logger.Info($"Commencing inserts for table {tablework.Key.ToString()}");
                            var pieces = tablework.Select(x => x.rowSourceId).ToList();
                            if (RC >= beforeInserts + (pieces.Count() * 10))
                            {
                                logger.Info("Table " + tablework.Key.ToString() + " has already been handled in a previous partial update. Skipping...");
                                beforeInserts += pieces.Count() * 10;
                                continue;
                            }
                            //Updates
                            var PARTITIONS = 10;
                            var TASKS = new List<Task>();
                            var pieceBag = new ConcurrentBag<int>(pieces);
                            var IDENTS = new ConcurrentBag<Guid>(Enumerable.Range(0, pieces.Count()).Select(x => Guid.NewGuid()));
                            var USED = new ConcurrentBag<Guid>();

                            // Same nine-worker fetch-and-write scheme as the inserts, without
                            // timing, followed by StitchUpdates.
                            for (int p = 0; p < PARTITIONS - 1; p++)
                            {
                                TASKS.Add(Task.Run(() =>
                                {
                                    var pieces = new List<int>();
                                    while (pieces.Count < PIECES_PER_PASS && pieceBag.TryTake(out int piece))
                                    {
                                        pieces.Add(piece);
                                    }

                                    while (pieces.Count > 0)
                                    {
                                        //Fetch
                                        var pieceShell = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, pieces.First() + pieces.Count - 1, pieces.First(), tablework.Key, out errCode, out status);
                                        if (errCode != StatCode.SUCCESS)
                                        {
                                            logger.Error($"Failed to get data for work piece {pieces.First()} with a max count of {pieces.Count}.");
                                            throw new Exception("Fail to get data.");
                                        }

                                        IDENTS.TryTake(out Guid ident);
                                        File.WriteAllBytes(targetFolder + "/" + ident + ".dat",
                                            com.ExecuteLazyUpdate(tablework.Key,
                                            pieceShell.Rows,
                                            pieces.Count(),
                                            ts.Infos.FirstOrDefault(x => x.TableId == tablework.Key)));
                                        USED.Add(ident);
                                        pieces.Clear();
                                        while (pieces.Count < PIECES_PER_PASS && pieceBag.TryTake(out int piece))
                                        {
                                            pieces.Add(piece);
                                        }
                                    }
                                }));
                            }
                            await Task.WhenAll(TASKS);
                            StitchUpdates(targetFolder, USED, fmngr, download, progress, socket, config);

                        }
                    }//For each update workpieces
                }
                else
                {
                    logger.Info("Updated have already been handled in a previous partial update. Skipping...");
                    beforeInserts += afterInserts;
                }
                logger.Info("Clearing last positions and reinserting...");
                // Runs on every path that reaches here, whether or not inserts or updates were
                // skipped.
                com.ClearLastPositions();

                //Check if user cancelled the download
                if (download.IsPaused)
                {
                    // The pause checks from here on save the counter before returning, so a resume
                    // starts at the first unfinished stage.
                    download.RowCTR = RC;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    return StatusCode.CANCELLED;
                }

                GC.Collect();
                // The spine stage spans spineTable.TableMax offsets after the insert and update
                // stages.
                if (RC < beforeInserts + spineTable.TableMax)
                {
                    logger.Info($"Beggining Spine refresh. Total rows: {spineTable.TableMax}");
                    Stopwatch chunkSpineStopwatch = new Stopwatch();
                    chunkSpineStopwatch.Start();
                    // One request covers rows 1 to TableMax, so the whole spine comes back at once
                    // and replaces the TABLE contents after that table is cleared.
                    var spine = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, spineTable.TableMax, 1, spineTable.TableId, out errCode, out status);
                    chunkSpineStopwatch.Stop();
                    logger.Info($"Call to command ChunkRequest took {chunkSpineStopwatch.ElapsedMilliseconds}");
                    // A WebException goes to the first catch, which returns REQUEST_FAILURE
                    // without deleting the database.
                    if (errCode != StatCode.SUCCESS) throw new WebException("Fail to get data.");
                    com.ClearTable(TableRef.TABLE);
                    com.SetRows(TableRef.TABLE, spine.Rows);
                    RC += spineTable.TableMax;
                    beforeInserts += spineTable.TableMax;
                    download.RowCTR = RC;
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"Spine refresh already completed. Total rows: {spineTable.TableMax}. Skipping...");
                    beforeInserts += spineTable.TableMax;
                }

                //Check if user cancelled the download
                if (download.IsPaused)
                {
                    download.RowCTR = RC;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    return StatusCode.CANCELLED;
                }
                GC.Collect();
                // The title mapping refresh has no row count of its own and is weighted as a fixed
                // 100 offsets.
                if (RC < beforeInserts + 100)
                {
                    logger.Info($"Beggining mapping refresh. Total rows: 100");
                    // The title is found through the VersionInfo entry whose VersionRef matches
                    // the target version.
                    FetchTitleMappings(com, config.TitleInfo[config.VersionInfo.Where(x => x.Value.VersionRef == newBookRef).FirstOrDefault().Value.TitleId].TitleRef, true);
                    RC += 100;
                    beforeInserts += 100;
                    download.RowCTR = RC;
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"mapping refresh already completed. Total rows: 100. Skipping...");
                    beforeInserts += 100;
                }
                var headerTable = ts.Infos.Where(x => x.TableId == TableRef.HEADER).First();

                //Check if user cancelled the download
                if (download.IsPaused)
                {
                    download.RowCTR = RC;
                    config.SetLocalDownloadState(download, progress, socket, false);
                    return StatusCode.CANCELLED;
                }
                // The header stage is the last counted stage and is reloaded whole from rows 1 to
                // TableMax, like the spine.
                if (RC < beforeInserts + headerTable.TableMax)
                {
                    logger.Info($"Beggining Header refresh. Total rows: {headerTable.TableMax}");
                    //Take the Header
                    Stopwatch chunkHeaderStopwatch = new Stopwatch();
                    chunkHeaderStopwatch.Start();
                    var header = channel.ChunkRequest(channel.ProtocolId, response.VersionRef, Session, headerTable.TableMax, 1, headerTable.TableId, out errCode, out status);
                    chunkHeaderStopwatch.Stop();
                    logger.Info($"Call to command ChunkRequest took {chunkHeaderStopwatch.ElapsedMilliseconds}");
                    if (errCode != StatCode.SUCCESS) throw new WebException("Fail to get data.");
                    com.ClearTable(TableRef.HEADER);

                    com.SetRows(TableRef.HEADER, header.Rows);

                    //Header Read/Written. We essentially don't need to update the headers, so we'll just direct update the Row Ctr
                    //Update rc to 90% to shortcut any possible subsequent download attempts.
                    download.RowCTR = (int)Math.Floor((RC + headerTable.TableMax) * 0.9);
                    config.SetLocalDownloadState(download, progress, socket, false);
                }
                else
                {
                    logger.Info($"Header refresh already completed. Total rows: {headerTable.TableMax}. Skipping...");
                }

                //Hash key must be updated last or there could be infinite loops if we run into a fatal issue at the end of Procedure
                com.RekeyDatabse(key, config.GetA(config.VersionInfo.First(x => x.Value.VersionRef == newBookRef).Key).b);
                // The stored key for this version is replaced with the new one only after the
                // database has been rekeyed.
                config.DeleteA(download.VersionId);
                config.InsertA(download.VersionId, key);

                // Marking the counter complete and switching the type to SYNC ends the download;
                // no stage offset can exceed RowTotal.
                download.RowCTR = download.RowTotal;
                download.DownloadType = DownloadType.SYNC;
                config.SetLocalDownloadState(download, progress, socket, false);
                logger.Info($"Update completed. Outputting statistics...");
                updateStopWatch.Stop();
                logger.InfoFormat("for Book, elapsed time, {0} minutes, {1} seconds, {2} milliseconds",
                    updateStopWatch.Elapsed.Minutes, updateStopWatch.Elapsed.Seconds, updateStopWatch.Elapsed.Milliseconds);
                return StatusCode.SUCCESS;
            }
            catch (WebException ex)
            {
                logger.Error("Failure to Download update for book given: " + ex.Message, ex);
                return StatusCode.REQUEST_FAILURE;
            }
            catch (Exception ex)
            {
                logger.Error("Failure to Download update for book given: " + ex.Message, ex);
                try
                {
                    // If cleanup also fails, it is logged as fatal and the FAILTOGET result is
                    // still returned.
                    com.DeleteDatabase();
                    config.DeleteVersion(download.VersionId);
                }
                catch (Exception ex2)
                {
                    logger.Fatal("Could not delete database after failure.", ex2);
                }
                return StatusCode.FAILTOGET;
            }
        }
    }
}
