/*
 * Wraps each server command exposed by the communication channel (publisher titles, update diffs,
 * chunked table download, activity upload, purchases, sessions, device id, keys and logins) with
 * timing, logging and status translation. Most methods start a Stopwatch, call the channel with
 * channel.ProtocolId and a session Guid, log the elapsed milliseconds, and turn a null response or
 * a caught exception into StatusCode.TIMEOUT with a null result. Session is the shared state:
 * PutSession and RunLogin overwrite it with the server-issued reference, and many other calls send
 * it. HandleNextChunk is meant to be called repeatedly, since the download object's LastTableId,
 * LastCoveredRange and RowCTR carry progress from one call to the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Common.Communication;
using Newtonsoft.Json.Linq;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using Op=RALROZA.Common.Operation;

namespace RALROZA.Presenters.Default;

/// <summary>
/// Responsible for all syncing actions with the server
/// </summary>
public partial class SyncManager: ISyncManager
{
    #region Properties

    #region Session
    /// <summary>
    /// Session reference sent with session-scoped requests; it stays Guid.Empty until PutSession or
    /// a successful RunLogin assigns the server's SessionRef.
    /// </summary>
    public Guid Session { get; set; }

    /// <summary>
    /// Passes straight through to the channel, so reading or writing it always reflects the
    /// channel's own setting.
    /// </summary>
    public string ServerConnectionString
    {
        get => channel.ServerConnectionString;
        set => channel.ServerConnectionString = value;
    }

    #endregion // Session

    #endregion // Properties

    #region ISyncManager

    #region Public Methods

    /// <summary>
    /// Sends one PublisherTitlesRequest per publisher and merges the results. Each publisherRef
    /// must be distinct and present as a key in lastRequestDates, because both output dictionaries
    /// are filled with Add and the date is read by indexer. A publisher whose request fails keeps
    /// its old date in serverTimestamp, so the next call asks from the same point.
    /// </summary>
    public IEnumerable<ISubscribedPublisherInfo> GetAvailableTitles(IEnumerable<Guid> publisherRefs, Dictionary<Guid, DateTime> lastRequestDates, string language, out Dictionary<Guid, StatusCode> status, out Dictionary<Guid, DateTime> serverTimestamp)
    {
        status = new Dictionary<Guid, StatusCode>();
        serverTimestamp = new Dictionary<Guid, DateTime>();
        var infoPool = new List<ISubscribedPublisherInfo>();

        foreach(var publisherRef in publisherRefs)
        {
            try
            {
                var tTimer = new Stopwatch();
                tTimer.Start();
                StatCode wireStat;
                // The last request date lets the server return only titles changed since then.
                var resp = channel.PublisherTitlesRequest(channel.ProtocolId, Session, publisherRef, lastRequestDates[publisherRef], language, out wireStat);
                tTimer.Stop();
                logger.Info("Call to command PublisherTitlesRequest took " + tTimer.ElapsedMilliseconds);

                // The server status is recorded even when the wire status is not OK; titles and
                // the new timestamp are taken only when both are OK.
                status.Add(publisherRef, resp.Status);
                if(wireStat == StatCode.OK
                   && resp.Status == StatusCode.OK)
                {
                    infoPool.AddRange(resp.AvailablePublishers);
                    serverTimestamp.Add(publisherRef, resp.Timestamp);
                }
                else
                {
                    // Reusing the caller's previous date means no titles are treated as seen when
                    // this request did not succeed.
                    serverTimestamp.Add(publisherRef, lastRequestDates[publisherRef]);

                    // DEFAULT is not logged as an error, only other non-OK statuses.
                    if(resp.Status != StatusCode.OK && resp.Status != StatusCode.DEFAULT)
                    {
                        Service.Log.Error("Could not sync available titles for publisher ref " + publisherRef + ". Status was " + resp.Status);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception for one publisher is contained here, so the loop goes on with the
                // remaining publishers.
                logger.Error("Available titles request failed ", ex);
                serverTimestamp.Add(publisherRef, lastRequestDates[publisherRef]);
                status.Add(publisherRef, StatusCode.FAILED);
            }
        }

        // Titles from all successful publishers are returned in one flat list, in request order.
        return infoPool;
    }

    /// <summary>
    /// Retrieves updates and collects the document ids that were
    /// inserted, deleted or modified.
    /// </summary>
    /// <param name="oldBookRef">Old book reference, use Guid.empty for full index</param>
    /// <param name="newBookRef">New book reference</param>
    public IUpdateInstructionCollection GetUpdateDataAndSetHashes(Guid oldBookRef, Guid newBookRef, out HashSet<int> insert, out HashSet<int> delete, out HashSet<int> modify)
    {
        // The three sets are created before anything else, so they are empty rather than
        // unassigned when null is returned.
        insert = new HashSet<int>();
        delete = new HashSet<int>();
        modify = new HashSet<int>();

        // A null update collection ends the method at once with empty sets.
        IUpdateInstructionCollection updates = GetUpdateData(oldBookRef, newBookRef);
        if(updates == null)
            return null;

        // There is a summit defect that does not include updates to the rendition in the binary
        // update. Resolving that is outside the scope of this release.  As a work around, this
        // closes the hole.
        int[] reconcileDocs = updates[UpdateAction.Modified].Where(x => x.TableId == TableRef.RENDITION).Select(x => x.rowTargetId).Except(updates[UpdateAction.Modified].Where(x => x.TableId == TableRef.DOCUMENT).Select(x => x.rowTargetId)).ToArray();
        // Each rendition row id marked Modified without a Modified document row of the same id
        // gets a document modification added. Example: Modified renditions {4, 7} and Modified
        // documents {7} give reconcileDocs {4}, so Modified(4, 4, DOCUMENT) is added. This runs
        // before the loops below, so id 4 also lands in modify.
        foreach(var docId in reconcileDocs)
        {
            updates.AddAction(UpdateAction.Modified, docId, docId, TableRef.DOCUMENT);
        }

        // The warning is logged only when at least one document modification was added.
        if(reconcileDocs.Any())
        {
            logger.Warn("THERE WAS " + reconcileDocs.Count() + " MISSING UPDATES FOR DOCUMENT WITHIN THE UPDATE FROM " + oldBookRef + " TO " + newBookRef + " THAT HAVE BEEN DISCOVERED AND RESOLVED.");
        }

        // Only DOCUMENT rows feed the delete set; rows for other tables stay in the returned
        // collection but are not hashed.
        foreach(IUpdateInstruction update in updates[UpdateAction.Deleted])
        {
            if(update.TableId == TableRef.DOCUMENT)
            {
                delete.UnionWith(new[] { update.rowTargetId });
            }
        }

        // Build Hash Insertions out of Update Insertions
        foreach(IUpdateInstruction update in updates[UpdateAction.Inserted])
        {
            // Inserted document ids are collected the same way; the set drops duplicates.
            if(update.TableId == TableRef.DOCUMENT)
            {
                insert.UnionWith(new[] { update.rowTargetId });
            }
        }

        // Hash Modifications
        foreach(IUpdateInstruction update in updates[UpdateAction.Modified])
        {
            // Modified document ids, including any added by the rendition reconciliation above.
            if(update.TableId == TableRef.DOCUMENT)
            {
                modify.UnionWith(new[] { update.rowTargetId });
            }
        }

        // The returned collection includes the document actions added above, not just what
        // GetUpdateData produced.
        return updates;
    }

    /// <summary>
    /// Advances a table download by at most one chunk and writes the new position back into the
    /// download object it returns. The table list comes from download.ServerByteInstructions, and
    /// the position from LastTableId and LastCoveredRange. Only DOCUMENT tables are fetched: for
    /// any other table no request is made, and the finally block marks that table as finished so
    /// the next call moves on. A checksum failure on five attempts returns null with FAILED instead
    /// of the download.
    /// </summary>
    public IDownloadStateInfoLocal HandleNextChunk(IDownloadStateInfoLocal download, Model.Interfaces.ComPipeline.IComPipeLine com, Guid versionRef, out StatusCode status)
    {
        StatCode wireStat;
        UserSessionStatusValues sessionStatus;

        long lastRowCTR = download.LastCoveredRange;
        TableRef lastTableFinished = download.LastTableId;
        long rowCTR = download.RowCTR;
        IRequestChunkResponse chunk = null;
        ITableShell currentTable = null;
        int multiplier = 0;
        bool rowsStored = false;
        try
        {
            // The server's table list is stored as bytes in the download state and is deserialized
            // again on every call.
            ITableShells metaDocumentTables = (ITableShells) channel.SerializerTool.Deserialize(TableRef.META, download.ServerByteInstructions);
            float total = download.RowTotal;
            long adjustCheck;
            // Searches for the table named by LastTableId. If none matches, currentTable is left
            // as the last table in the list.
            for(int i = 0; i < metaDocumentTables.Infos.Count();i++)
            {
                currentTable = metaDocumentTables.Infos.ElementAt(i);
                if(currentTable.TableId == lastTableFinished)
                {
                    // A table whose TableMax is not yet reached, or the final table in the list,
                    // is resumed in place.
                    if(currentTable.TableMax != lastRowCTR || i == metaDocumentTables.Infos.Count() -1)
                    {
                        // We found a live table or we dont have anymore to look at means we are on the high bound or a table with no new data
                        break;
                    }

                    // We found our finished table but not it's end means we are on lower bound
                    currentTable = metaDocumentTables.Infos.ElementAt(i+1);
                    lastRowCTR = 0;
                    break;
                }
            }

            // An empty table list leaves currentTable null; the exception is caught below and,
            // with no chunk, becomes TIMEOUT.
            if(currentTable == null)
            {
                throw new ArgumentException("metaDocumentTable was null!");
            }

            // RENDITION rows count six times toward RowCTR; every other table counts once.
            multiplier = currentTable.TableId == TableRef.RENDITION ? 6 : 1;
            // Chunk width. REZPACK uses a fixed 25; otherwise it is 1 + min(log10(total) * total *
            // 0.01, total - 1), using RowTotal. Example: total 10000 gives log10 4 * 100 = 400, so
            // 401; total 100 gives 2 * 1 = 2, so 3; total 1 gives 0, so 1.
            adjustCheck = currentTable.TableId == TableRef.REZPACK ? 25 : (1 + (int)Math.Min(  Math.Log10((double)total) * (total * 0.01), total-1));

            if(currentTable.TableId == TableRef.DOCUMENT)
            {
                int attempt = 0;
                Stopwatch tTimer = new Stopwatch();
                do {
                    tTimer.Start();
                    // The first range value is min(lastRowCTR + adjustCheck, TableMax); the second
                    // is 0 on a fresh table, otherwise lastRowCTR + 1. Example: with lastRowCTR
                    // 401, adjustCheck 401 and TableMax 1000, the values are 802 and 402.
                    chunk = channel.ChunkRequest(channel.ProtocolId, versionRef, Session, Math.Min(Convert.ToInt32(lastRowCTR + adjustCheck), currentTable.TableMax), Convert.ToInt32(lastRowCTR == 0 ? 0 : lastRowCTR + 1), currentTable.TableId, out wireStat, out sessionStatus);
                    
                    // MD5 over the current table's data from every returned row, flattened in
                    // order, compared to the checksum the server sent.
                    var remoteChecksum = PasswordHash.GetHashMD5(chunk.Rows.ToList()
                                                                                           .SelectMany(x => x[currentTable.TableId])
                                                                                           .ToArray());
                    attempt++;
                    if(chunk.MD5Checksum != remoteChecksum)
                    {
                        logger.ErrorFormat("CHUNK REQUEST CHECKSUM FAILURE. PROVIDED WAS {0} CALCULATED WAS {1}. THIS IS ATTEMPT {2}.",chunk.MD5Checksum, remoteChecksum, attempt);

                        // On the fifth mismatch the method returns null with FAILED. The finally
                        // block still runs, but rowsStored is false, so no progress is recorded.
                        if(attempt >= 5)
                        {
                            status = StatusCode.FAILED;
                            return null;
                        }
                    } else
                    {
                        logger.InfoFormat("Chunk Success checksum {0} matched {1} on attempt {2}.",chunk.MD5Checksum, remoteChecksum, attempt);
                        // A matching checksum leaves the retry loop; a mismatch below five
                        // attempts requests the same range again.
                        break;
                    }
                    tTimer.Stop();
                    logger.Info("Call to command ChunkRequest took " + tTimer.ElapsedMilliseconds);
                } while(true);


                // A non-OK chunk is turned into an exception, and the catch then reports the
                // chunk's own status.
                if(chunk.Status != StatusCode.OK)
                {
                    throw new Exception("chunk failure");
                }

                logger.Info("Beginning chunk insertion");
                tTimer.Restart();
                // rowsStored is set only after SetRows returns, so a failed insert does not
                // advance the position unless the conflict path below stores the rows.
                com.SetRows(currentTable.TableId, chunk.Rows);
                rowsStored = true;
                tTimer.Stop();
                logger.InfoFormat("Chunk insertion took {0} milliseconds", tTimer.ElapsedMilliseconds);
            }

            status = StatusCode.OK;
        }
        catch(WebException ex)
        {
            logger.Error(ex);
            status = StatusCode.TIMEOUT;
        }
        catch(Exception ex)
        {
            logger.Error(ex.ToString());
            // Unwraps to the innermost exception so a storage constraint error can be recognised
            // through any wrapping.
            while(ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            
            // A "Constraint" failure counts as a collision: the rows go to SetConflictedRows and
            // the chunk counts as done with status OK, so the download advances past it.
            if(ex.InnerException == null && ex.Message == "Constraint")
            {

                // COLLISION DETECTED
                if(currentTable != null && chunk != null)
                {
                    com.SetConflictedRows(currentTable.TableId, chunk.Rows);
                    rowsStored = true;
                }
                status = StatusCode.OK;
            }
            else if (chunk != null)
            {
                // A chunk that reported OK but failed later becomes FAILED; otherwise the server's
                // non-OK status is passed on.
                status = chunk.Status == StatusCode.OK ? StatusCode.FAILED : chunk.Status;
            } else
            {
                status = StatusCode.TIMEOUT;
            }
        }
        finally
        {
            // With no chunk, a non-DOCUMENT table is marked fully covered at its TableMax. A
            // DOCUMENT table keeps its old position, so the same range is retried on the next
            // call.
            if(chunk == null)
            {
                GC.Collect();
                if(currentTable != null && currentTable.TableId != TableRef.DOCUMENT)
                {
                    rowCTR = currentTable.TableMax;
                    download.RowCTR = rowCTR;
                    download.LastCoveredRange = rowCTR;
                    download.LastTableId = currentTable.TableId;
                }

            }
            // Progress advances only when rows were stored and access was not rejected.
            if(chunk != null && chunk.Status != StatusCode.ACCESS_REJECTED && rowsStored)
            {
                GC.Collect();
                // Adds the covered row count times the multiplier. Example: StartRange 402 and
                // EndRange 802 add 401 rows.
                rowCTR += ((chunk.EndRange - chunk.StartRange) + 1) * multiplier;
                download.RowCTR = rowCTR;
                download.LastCoveredRange = chunk.EndRange;
                download.LastTableId = chunk.TableIds;
                // Reaching the table's last row sets RowCTR to RowTotal.
                if(chunk.EndRange == currentTable.TableMax)
                {
                    download.RowCTR = download.RowTotal;
                }
            }
        }
        // The same download instance passed in is returned, mutated in place.
        return download;
    }
    #region Acitivity Report

    /// <summary>
    /// Puts a list of activities onto the server.
    /// </summary>
    /// <param name="actList">Activity List to send</param>
    /// <param name="wireStat">Wire status of the request</param>
    /// <param name="sessionInfo">Session status returned by the server</param>
    /// <returns>Server response.</returns>
    public IPutActivityResponse PutActivities(IEnumerable<IActivity> actList, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
    {
        // No exception handling here: channel failures propagate to the caller.
        var tTimer = new Stopwatch();
        tTimer.Start();
        var resp = channel.PutActivity(channel.ProtocolId, Session, actList, out wireStat, out sessionInfo);
        tTimer.Stop();


        if(resp.Status != StatusCode.OK)
        {
            // actList is enumerated again for the count and the Duration sum, so it should be a
            // collection that can be enumerated more than once.
            logger.ErrorFormat("Could not upload activities {0} totaling {1} minutes... Response status was: {2}.", actList.Count(), actList.Sum(x => x.Duration), resp.Status);
        } else
        {
            logger.Info("Call to command PutActivity took " + tTimer.ElapsedMilliseconds);
            logger.InfoFormat("Submitted a total of {0} activities adding up to {1} minutes of usage.", actList.Count(), actList.Sum(x => x.Duration));
        }
        return resp;
    }


    #endregion // Activity Report


    #region Put Cancel intent

    /// <summary>
    /// Cancels a purchase
    /// </summary>
    public IPutCancelIntentResponse PutCancelIntent(Guid sessionRef, Guid transactionRef, out StatusCode status)
    {
        // Stays DEFAULT only until the response or the catch sets it.
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            var resp = channel.PutCancelIntentRequest(channel.ProtocolId, sessionRef, transactionRef, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command PutCancelIntentRequest took " + tTimer.ElapsedMilliseconds);

            // A null response throws here and lands in the catch, which reports TIMEOUT.
            status = resp.Status;
            LogResponse("PutCancelIntentRequest", status);

            return resp;
        }
        catch(Exception ex)
        {
            logger.Error("PutCancelIntentRequest", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Put Cancel intent
    #region Put Operation

    /// <summary>
    /// Puts an operation request
    /// </summary>
    public void PutOperation(RALROZA.Common.Operation op, Object jsonArgs)
    {
        // Sends the operation and never reports a result: wire and session statuses are discarded,
        // and exceptions are logged and swallowed.
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessStatus;
            channel.PutOperation(channel.ProtocolId, Session, op, jsonArgs, out wireStat, out sessStatus);
            tTimer.Stop();
            logger.Info("Call to command PutOperation took " + tTimer.ElapsedMilliseconds);
        }
        catch(Exception ex)
        {
            logger.ErrorFormat("Failure to Put Operation : {0}", op);
            logger.Error("Put Operation error:", ex);
        }
    }

    #endregion  // Put Operation

    #region Put Purchase

    /// <summary>
    /// Puts a purchase or rent request
    /// </summary>
    /// <param name="publisherRef">Publisher Ref</param>
    /// <param name="storeId">Store ID</param>
    /// <param name="transactionId">Transaction ID</param>
    /// <param name="masterCode">Product Master Code to purchase or rent</param>
    /// <param name="productCode">Product code, for subscription plans, this is a master code</param>
    /// <param name="price">Totals cost</param>
    /// <param name="locale">Locale code (eg. en-US)</param>
    /// <param name="quantity">Quantity being purchased</param>
    /// <param name="startDate">Subscription start date (future)</param>
    /// <param name="endDate">Subscription end date (sliding expiration)</param>
    /// <returns>Put purchase response</returns>
    /// <param name="receipt">In app purchases and subscrioptions: The receipt from the app store</param>
    public IPutPurchaseResponse PutPurchase(Guid publisherRef,
                                            int storeId,
                                            string transactionId,
                                            string masterCode,
                                            string productCode,
                                            float price,
                                            string locale,
                                            int quantity,
                                            DateTime startDate,
                                            DateTime endDate,
                                            Int16 subscriptionDuration,
                                            int durationInterval,
                                            Byte[] receipt,
                                            Guid sessionRef,
                                            out StatusCode status)
    {
        // DEFAULT is replaced by the server status, or by TIMEOUT on any exception.
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireSC;
            UserSessionStatusValues sessionInfo;
            var resp = channel.PutPurchaseRequest( channel.ProtocolId,
                                                   sessionRef,
                                                   publisherRef,
                                                   storeId,
                                                   transactionId,
                                                   masterCode,
                                                   productCode,
                                                   price,
                                                   locale,
                                                   quantity,
                                                   startDate,
                                                   endDate,
                                                   receipt,
                                                   out wireSC,
                                                   out sessionInfo);
            tTimer.Stop();

            logger.Info("Call to command PutPurchaseRequest took " + tTimer.ElapsedMilliseconds);


            // status carries the server's status even when the wire status is not OK, so a caller
            // can get OK in status with a null return.
            status = resp.Status;
            LogResponse("PutPurchase", status);

            // The response is returned only when both the wire status and the server status are
            // OK.
            if(wireSC == StatCode.OK && resp.Status == StatusCode.OK)
            {
                return resp;
            }
            return null;
        }
        catch(Exception ex)
        {
            logger.Error("PutPurchase failed", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Put Purchase

    #region Put Purchase Confirm

    /// <summary>
    /// Confirms or declines a purchase
    /// </summary>
    public IPutPurchaseConfirmResponse PutPurchaseConfirm(Guid sessionRef, Guid transactionRef, int storeId, string transactionId, Byte[] receipt, out StatusCode status)
    {
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            var resp = channel.PutPurchaseConfirmRequest(channel.ProtocolId, sessionRef, transactionRef, storeId, transactionId, receipt, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command PutPurchaseConfirmRequest took " + tTimer.ElapsedMilliseconds);

            // A null response is reported as TIMEOUT without logging a response status.
            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }

            status = resp.Status;
            LogResponse("PutPurchaseConfirmRequest", status);

            return resp;
        }
        catch(Exception ex)
        {
            logger.Error("PutPurchaseConfirmRequest", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Put Purchase Confirm

    #region Put Purchase Intent

    /// <summary>
    /// Expresses an intent to purchase an item.
    /// </summary>
    public IPutPurchaseIntentResponse PutPurchaseIntent(Guid sessionRef, Guid publisherRef, int storeId, string productCode, out StatusCode status)
    {
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            // Uses the caller's sessionRef rather than the Session property.
            var resp = channel.PutPurchaseIntentRequest(channel.ProtocolId, sessionRef, publisherRef, storeId, productCode, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command PutPurchaseIntentRequest took " + tTimer.ElapsedMilliseconds);


            // A null response is reported as TIMEOUT without logging a response status.
            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }

            status = resp.Status;
            LogResponse("PutPurchaseIntentRequest", status);

            return resp;
        }
        catch(Exception ex)
        {
            logger.Error("PutPurchaseIntentRequest", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Purt Purchase Intent

    #region Session Request

    /// <summary>
    /// Puts the hash to create or authorize a session.
    /// </summary>
    /// <param name="sessionRef">Guid reference to session</param>
    public IPutHashResponse PutSession(Guid sessionRef, string saltedPassword, out StatusCode status)
    {
        // Kept outside the try so a response obtained before an exception is still returned.
        IPutHashResponse resp = null;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            resp = channel.PutHash(channel.ProtocolId, sessionRef, saltedPassword, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command PutHash took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            // On any non-null response, Session is replaced by the server's SessionRef before the
            // status is checked.
            Session = resp.SessionRef;
            status = resp.Status;
        }
        catch(Exception ex)
        {
            logger.Error("PutSession failed", ex);
            status = StatusCode.TIMEOUT;
        }
        // Runs after the catch too, so exceptions are logged with TIMEOUT; only a null response
        // returns before this point.
        LogResponse("PutSession", status);

        return resp;
    }

    #endregion // Session Request

    /// <summary>
    /// Sends a request for a publication Access through the communication channel.
    /// </summary>
    /// <param name="titleRef">Reference to the desired title</param>
    /// <param name="versionRef">Reference to the desired version</param>
    public StatusCode RequestAccess(Guid titleRef, Guid versionRef)
    {
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            // Only the status of the response is kept; a null response throws and becomes TIMEOUT.
            var status = channel.RequestAccess(channel.ProtocolId, titleRef, versionRef, Session, out wireStat, out sessionInfo).Status;
            tTimer.Stop();
            logger.Info("Call to command RequestAccess took " + tTimer.ElapsedMilliseconds + " and returned " + status);

            return status;
        }
        catch(Exception ex)
        {
            // Any failure is reported as TIMEOUT, whatever its cause.
            logger.Error(ex.Message + "||" + ex.StackTrace);
            return StatusCode.TIMEOUT;
        }
    }

    #region Device Identification

    /// <summary>
    /// Gets the device id provided by the server
    /// </summary>
    public Guid RequestDeviceIdentifier()
    {
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            var resp = channel.DeviceIdRequest(channel.ProtocolId, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command DeviceIdRequest took " + tTimer.ElapsedMilliseconds);

            // Guid.Empty is the failure value, so callers must check for it.
            if(resp == null)
            {
                logger.Error("DeviceIdRequest response was null");
                return Guid.Empty;
            }
            // The response status is only logged; DeviceId is returned whatever the status is.
            LogResponse("DeviceIdRequest", resp.Status);

            return resp.DeviceId;
        }
        catch(Exception ex)
        {
            logger.Error("DeviceIdRequest", ex);
            return Guid.Empty;
        }
    }

    #endregion // Device Identification

    #region Request Key

    /// <summary>
    /// Fetches decryption key from the server.
    /// </summary>
    public StatusCode RequestKey(Guid versionRef, out string iebKey, out string checksum)
    {
        // Up to ten attempts, back to back with no delay between them.
        int tryCount = 0;
        while(true)
        {
            try
            {
                // Both outputs are reset on each attempt, so a failed run ends with them empty.
                iebKey = "";
                checksum = "";

                var tTimer = new Stopwatch();
                tTimer.Start();
                StatCode wireStat;
                UserSessionStatusValues sessionInfo;
                var resp = channel.FileRequest(channel.ProtocolId, versionRef, Session, 0, out wireStat, out sessionInfo);
                tTimer.Stop();
                logger.Info("Call to command FileRequest took " + tTimer.ElapsedMilliseconds);

                // A null or non-OK response is forced into the catch so it counts as a failed
                // attempt.
                if(resp == null || resp.Status != StatusCode.OK)
                {
                    throw new Exception("Could not get key.");
                }

                iebKey = resp.Phrase;
                checksum = resp.ExpectedChecksum;

                // Reached only when the status is OK.
                return resp.Status;
            }
            catch(Exception ex)
            {
                tryCount++;
                logger.Error("Key fetch failed", ex);
                iebKey = "";
                checksum = "";

                // After the tenth failure the loop ends with TIMEOUT and empty outputs.
                if(tryCount >= 10)
                {
                    return StatusCode.TIMEOUT;
                }
            }
        }
    }

    #endregion // Request Key

    #region Request Pre User

    /// <summary>
    /// Fetches a pre-created user for the provided publisher.
    /// </summary>
    /// <param name="publisherRef">The publisher to request an anonymous user for</param>
    /// <param name="status">Output status of the request</param>
    public IRequestPreUserResponse RequestPreUser(Guid publisherRef, out StatusCode status)
    {
        // DEFAULT is replaced by the server status, or by TIMEOUT on a null response or an
        // exception.
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            var resp = channel.RequestPreUser(channel.ProtocolId, publisherRef, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command RequestPreUser took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            status = resp.Status;
            LogResponse("RequestPreUser", status);

            return resp;
        }
        catch(Exception ex)
        {
            logger.Error("RequestPreUser", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Request Pre User

    #region In App Receipts

    #region Put App Receipt

    /// <summary>
    /// Recovers purchases an app receipt
    /// </summary>
    /// <param name="storeId">ID of the store with which the receipt is associated</param>
    /// <param name="receipt">The raw data of the receipt</param>
    public IPutAppReceiptResponse RestorePurchases(int storeId, Byte[] receipt, Guid publisherRef, out StatusCode status)
    {
        // Uses the Session property, not a caller-supplied session reference.
        status = StatusCode.DEFAULT;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            var resp = channel.PutAppReceiptRequest(channel.ProtocolId, Session, publisherRef, storeId, receipt, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command PutAppReceiptRequest took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            status = resp.Status;
            LogResponse("PutAppReceiptRequest", status);

            return resp;
        }
        catch(Exception ex)
        {
            logger.Error("PutAppReceiptRequest", ex);
            status = StatusCode.TIMEOUT;
            return null;
        }
    }

    #endregion // Put App Receipt

    #endregion // In App Receipts

    #region Provider Login

    /// <summary>
    /// Starts a user session
    /// </summary>
    public IProviderLoginResponse RunLogin(Guid sessionRef, string username, string password, string deviceId, int width, int height, string deviceDescription, out StatusCode status, AuthProviderType provider, string token, string platform, string appVersion)
    {
        // Sends the login, then on success adopts the new session and reports an OpenSession
        // operation to the server.
        IProviderLoginResponse resp = null;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            // platform and appVersion are not sent with the login itself; they travel only in the
            // OpenSession operation below.
            resp = channel.ProvLoginRequest(channel.ProtocolId, sessionRef, deviceId, deviceDescription, username, password, width, height, application, token, out wireStat, out sessionInfo, provider);
            tTimer.Stop();
            logger.Info("Call to command ProvLoginRequest took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            // Null permissions are replaced by an empty list so callers can enumerate them without
            // a null check.
            if(resp.UserPermissions == null)
            {
                resp.UserPermissions = new List<IPermission>();
            }
            status = resp.Status;
            if(status == StatusCode.OK)
            {
                var args = new JObject();
                args.Add("deviceId", deviceId);
                args.Add("deviceDescription", deviceDescription);
                args.Add("platform", platform);
                args.Add("appVersion", appVersion);
                // Session must be set before PutOperation, because that call sends Session and
                // OpenSession has to go out under the new session.
                Session = resp.SessionRef;
                PutOperation(Op.OpenSession, args);
            }
        }
        catch(Exception ex)
        {
            logger.Error("RunLogin failed", ex);
            status = StatusCode.TIMEOUT;
        }
        // Also runs after the catch, so exceptions are logged with TIMEOUT.
        LogResponse("ProvLoginRequest", status);

        return resp;
    }

    /// <summary>
    /// Requests a session acting as targetUser; unlike RunLogin, it leaves the Session property
    /// unchanged.
    /// </summary>
    public IProviderLoginResponse ImpersonateUser(Guid sessionRef, Guid deviceId, long targetUser, out StatusCode status)
    {
        IProviderLoginResponse resp = null;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;
            resp = channel.ImpersonateAccountRequest(channel.ProtocolId, sessionRef, deviceId, targetUser, out wireStat, out sessionInfo);
            tTimer.Stop();
            logger.Info("Call to command ImpersonateUser took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            status = resp.Status;
        }
        catch(Exception ex)
        {
            logger.Error("RunLogin failed", ex);
            status = StatusCode.TIMEOUT;
        }
        LogResponse("ImpersonateUser", status);

        return resp;
    }
    /// <summary>
    /// Always sends AuthProviderType.RALROZA as the provider, and leaves the Session property
    /// unchanged.
    /// </summary>
    public ISsoLoginResponse RunSsoLogin(Guid sessionRef, string username, string deviceId, int width, int height, string deviceDescription, out StatusCode status, string authToken, Guid publisherRef, string tenantOverride)
    {
        ISsoLoginResponse resp = null;
        try
        {
            var tTimer = new Stopwatch();
            tTimer.Start();
            StatCode wireStat;
            UserSessionStatusValues sessionInfo;

            resp = channel.SsoLoginRequest(channel.ProtocolId, sessionRef, deviceId, deviceDescription, username, width, height, deviceDescription, authToken, out wireStat, out sessionInfo, AuthProviderType.RALROZA, publisherRef, tenantOverride);
            tTimer.Stop();
            logger.Info("Call to command ProvLoginRequest took " + tTimer.ElapsedMilliseconds);

            if(resp == null)
            {
                status = StatusCode.TIMEOUT;
                return null;
            }
            status = resp.Status;
        }
        catch(Exception ex)
        {
            logger.Error("RunLogin failed", ex);
            status = StatusCode.TIMEOUT;
        }
        LogResponse("ProvLoginRequest", status);

        return resp;
    }

    /// <summary>
    /// Uses the current CommunicationChannel to make the desired login request
    /// </summary>
    /// <param name="username">The username to log in with</param>
    /// <param name="password">The password to log in with</param>
    /// <param name="deviceId">A unique stable device id to use for the request</param>
    /// <param name="width">The display size of the device - Width</param>
    /// <param name="height">The display size of the device - Height</param>
    /// <param name="deviceDescription">Either PHONE or TABLET</param>
    /// <param name="status">The wire status of the request</param>
    public IProviderLoginResponse RunLogin(string username, string password, string deviceId, int width, int height, string deviceDescription, string token, out StatusCode status, AuthProviderType provider, string platform, string appVersion)
    {
        // Uses the current Session as the session reference for the login.
        var resp = RunLogin(Session, username, password, deviceId, width, height, deviceDescription, out status, provider, token, platform, appVersion);

        // status is OK only when a response came back, so resp is not null inside this branch.
        if(status == StatusCode.OK)
        {
            Session = resp.SessionRef;
        }

        return resp;
    }
    #endregion // Provider Login

    #endregion // Public Methods

    #endregion // ISyncManager

}
