/*
 * Sends the locally recorded user-content meta actions (new, modified, deleted) to the server.
 * When the server reports a missing reference, it first pulls the server's changes and then
 * retries. The public UploadNewActions takes the pending actions out of the meta store, sorts them
 * by modification type and passes them to RecursiveUploadAttempts, which calls GetActionTables. On
 * MetaActionNotFound it runs the private UploadNewActions overload, which downloads rows since the
 * last sync, merges them into insert, update and delete sets, applies them to the user content and
 * calls RecursiveUploadAttempts again. The downloadBeforeUploadInProgress field limits this to one
 * download per upload, and every failed attempt writes the taken actions back to the meta store.
 */
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using TableName = RALROZA.Common.TableRef;

namespace RALROZA.Presenters.Default
{
    public partial class SyncManager : ISyncManager
    {
        /// <summary>
        /// Set only while RecursiveUploadAttempts runs the download-then-retry path, and reset in a
        /// finally block. While it is true, a second MetaActionNotFound from the retry falls into
        /// the revert branch instead of starting another download. This bounds the recursion to one
        /// level.
        /// </summary>
        private bool downloadBeforeUploadInProgress;

        #region Private methods

        #region Upload
        #region Recursion
        /// <summary>
        /// A try to upload new actions that was issued because we didn't found the required reference
        /// </summary>
        /// <param name="downloadInfo"></param>
        /// <param name="progress"></param>
        /// <param name="config"></param>
        /// <param name="metaUserContent"></param>
        /// <param name="userContent"></param>
        /// <param name="user"></param>
        /// <param name="newList"></param>
        /// <param name="modList"></param>
        /// <param name="delList"></param>
        /// <param name="modifiedTables"></param>
        /// <returns></returns>
        public StatusCode RecursiveUploadAttempts(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress
            , IConfiguration config
            , IMetaUserContent metaUserContent
            , IUserContent userContent
            , IUser user
            , Dictionary<Guid, IList<IMetaActions>> newList
            , Dictionary<Guid, IList<IMetaActions>> modList
            , Dictionary<Guid, IList<IMetaActions>> delList
            , HashSet<TableRef> modifiedTables
            )
        {

            // Flattens the three per-guid buckets into one list for the request; the grouping by
            // guid is not sent.
            List<IMetaActionsData> lst = new List<IMetaActionsData>();
            IVersionInfoLocal version = config.VersionInfo[downloadInfo.VersionId];
            foreach (var itm in newList.Values)
            {
                lst.AddRange(itm);
            }
            foreach (var itm in modList.Values)
            {
                lst.AddRange(itm);
            }
            foreach (var itm in delList.Values)
            {
                lst.AddRange(itm);
            }
            // Anonymous users always send the current UTC time as the sync start. Signed-in users
            // send the last stored user-content sync time for this version.
            DateTime from = DateTime.UtcNow;
            if (!user.IsAnonymous)
            {
                from = config.VersionLicenseInfo[version.Id].LastUCSync;
            }

            // An empty action list returns early only when a sync point exists. For example, a
            // signed-in user whose LastUCSync is still DateTime.MinValue (never synced) still
            // calls the server with zero actions. An anonymous user never has MinValue here, so
            // with no actions it always returns NoMetaActionsFound, which the public caller turns
            // into OK.
            if (lst.Count == 0 && from != DateTime.MinValue)
            {
                return StatusCode.NoMetaActionsFound;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The server receives the actions together with the sync start time. The returned
            // Status decides which branch below runs.
            var response = this.channel.GetActionTables(this.channel.ProtocolId, Session
                , version.VersionRef, lst, from, out StatCode stat, out UserSessionStatusValues sessionStatus);
            sw.Stop();
            Service.Log.InfoFormat("Get Action Tables request for versionRef {0} took {1} ms", version.VersionRef, sw.ElapsedMilliseconds);
            // A null response is turned into a WebException so that the callers' WebException
            // handlers revert the actions and return UCUploadServiceStatusCodeInvalid.
            if (response == null)
            {
                throw new WebException("IPutUCUploadResponse was empty");
            }
            // On a license limit the actions are written back to the meta store so they stay
            // pending, and the server's status is passed on unchanged.
            if (response.Status == StatusCode.LicenseRestrictionReached)
            {

                // Any exception during the revert is logged and swallowed, so the license status
                // is still returned.
                try
                {
                    foreach (var itm in delList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }

                    foreach (var itm in modList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }
                    foreach (var itm in newList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                return response.Status;
            }
            else if (response.Status == StatusCode.InvalidVersionRefDetected)
            {

                foreach (var itm in delList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }

                foreach (var itm in modList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }
                foreach (var itm in newList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }
                return StatusCode.InvalidVersionRefDetected;
            }
            response.SessionRef = Session;
            response.VersionRef = version.VersionRef;


            // On success the bar is forced to full (100 of 100), and the server timestamp becomes
            // the next sync start. It is stored both through the configuration setter and on the
            // in-memory license info, so the next call to this method reads the new value.
            if (response.Status == StatusCode.OK)
            {
                downloadInfo.RowCTR = 100;
                downloadInfo.RowTotal = 100;
                progress.Report(downloadInfo);
                config.SetUcSyncTimestamp(response.ServerTimestamp, version.Id);
                config.VersionLicenseInfo[version.Id].LastUCSync = response.ServerTimestamp;
                return response.Status;
            }
            //if there is Actions not found, then proceed to upload the new ones
            else if (response.Status == StatusCode.MetaActionNotFound && !this.downloadBeforeUploadInProgress)
            {
                this.downloadBeforeUploadInProgress = true;
                try
                {
                    return UploadNewActions(downloadInfo, progress, config, metaUserContent, userContent, user, newList, modList, delList, modifiedTables);
                }
                finally
                {
                    this.downloadBeforeUploadInProgress = false;
                }
            }
            else
            {
                // Every other status, including a repeated MetaActionNotFound during the retry,
                // restores the actions and returns the status as is.
                foreach (var itm in delList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }
                foreach (var itm in modList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }
                foreach (var itm in newList.Values)
                {
                    RevertMetaActions(itm, metaUserContent);
                }
                return response.Status;
            }
        }
        #endregion
        #endregion


        #region Download
        #region Reporting
        /// <summary>
        /// Throttles progress events. A report is sent only if at least 500 ms have passed since
        /// spamProtector was last restarted, and the timer restarts after each report that is sent.
        /// Calls in between are dropped, so the final counts of a phase may never be reported.
        /// </summary>
        private void ReportUcDownload(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, int globalCounter, int totalRows)
        {
            if (this.spamProtector.ElapsedMilliseconds < 500)
            {
                return;
            }
            Service.Log.Info("Reporting UC " + globalCounter + " out of " + totalRows);



            downloadInfo.RowCTR = globalCounter;
            downloadInfo.RowTotal = totalRows;
            progress.Report(downloadInfo);
            this.spamProtector.Restart();
        }

        #endregion
        #region Helpers
        /// <summary>
        /// Reverts the meta actions
        /// </summary>
        /// <param name="actionsList">The actions to revert.</param>
        /// <param name="userMetaContent">Content of the User meta.</param>
        private void RevertMetaActions(IEnumerable<IMetaActions>? actionsList, IMetaUserContent? userMetaContent)
        {
            // A null list is a no-op. Each non-null action is put back into the meta store with
            // SetMetaAction, undoing the ClearMetaActions done before the upload.
            if (actionsList == null)
            {
                return;
            }
            // A failure while restoring stops the remaining actions in this list and is only
            // logged. The caller's loop then continues with the next list.
            try
            {
                foreach (var action in actionsList)
                {
                    if (action != null)
                    {
                        userMetaContent!.SetMetaAction(action);
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Reverting actions failed", ex);
            }
        }

        /// <summary>
        /// Determines whether the specified target is updated or added. Also, we add content to the target
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="table">The table.</param>
        /// <param name="data">The data.</param>
        /// <returns> a boolean indicating whether an instruction set is added in target in the end for the given table, or not</returns>
        private bool UpdatedOrAdded(
            Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> target,
            TableRef table,
            IUCDataRow data)
        {

            // Creates the per-table row dictionary on first use, so callers never have to check
            // for the table.
            if (!target.ContainsKey(table))
            {
                target.Add(table, new Dictionary<Guid, IUCDataRow>());
            }
            // Returns true only when the row reference was already present; the stored row is then
            // replaced by the newer data. A first-time row is added and gives false. Callers use
            // true to add one extra unit to the progress counter.
            if (target[table].ContainsKey(data.RowReference))
            {
                target[table][data.RowReference] = data;
                return true;
            }
            target[table].Add(data.RowReference, data);
            return false;
        }

        /// <summary>
        /// Uploads the new actions to our database
        /// </summary>
        /// <param name="userContent">Content of the user.</param>
        /// <returns>true if successful, false otherwise</returns>
        public StatusCode UploadNewActions(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress
            , IConfiguration config
            , IMetaUserContent metaUserContent
            , IUserContent userContent
            , IUser user
            , out IEnumerable<TableName> updatedTables
            , List<IMetaActions>? endList = null
            , List<IMetaActions>? initialList = null
            )
        {
            // The public entry point. It collects the pending actions, buckets them and returns
            // the set of tables the download step changed through updatedTables.
            HashSet<TableName> modifTables = new HashSet<TableName>();
            updatedTables = new List<TableName>();
            Dictionary<Guid, IList<IMetaActions>> newList = new Dictionary<Guid, IList<IMetaActions>>();
            Dictionary<Guid, IList<IMetaActions>> modList = new Dictionary<Guid, IList<IMetaActions>>();
            Dictionary<Guid, IList<IMetaActions>> delList = new Dictionary<Guid, IList<IMetaActions>>();

            try
            {
                List<IMetaActions>? mal;
                // With no initialList, all pending actions are taken and then cleared from the
                // store. From here the three local lists are their only copy, which is why every
                // failure path below writes them back.
                if (initialList == null && metaUserContent != null)
                {
                    mal = metaUserContent.GetMetaActionsList().ToList();
                    metaUserContent.ClearMetaActions();
                }
                else
                {
                    mal = initialList;
                }

                if (mal != null)
                {
                    // Actions are grouped by UCGuid within their bucket. A modification type other
                    // than Delete, Modified or New goes into no list, so it is neither sent nor
                    // restored later.
                    foreach (IMetaActions meta in mal)
                    {
                        switch (meta.Modification)
                        {
                            case ModificationType.Delete:
                                AddMetaAction(delList, meta.UCGuid, meta);
                                break;
                            case ModificationType.Modified:
                                AddMetaAction(modList, meta.UCGuid, meta);
                                break;
                            case ModificationType.New:
                                AddMetaAction(newList, meta.UCGuid, meta);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // modifTables is filled only by the download step. When the upload succeeds
                // directly, updatedTables comes back empty.
                var res = RecursiveUploadAttempts(downloadInfo, progress, config, metaUserContent, userContent, user, newList, modList, delList, modifTables);
                updatedTables = modifTables;
                // Having nothing to upload counts as success for callers of this method.
                if (res == StatusCode.NoMetaActionsFound)
                {
                    res = StatusCode.OK;
                }
                return res;
            }
            catch (WebException wex)
            {
                this.logger.Error("WebException Channel.GetActionTables: " + wex.Message, wex);
                foreach (IList<IMetaActions> itm in delList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in modList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in newList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }
                return StatusCode.UCUploadServiceStatusCodeInvalid;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message + "||" + ex.StackTrace, ex);
                foreach (IList<IMetaActions> itm in delList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in modList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in newList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }
                return StatusCode.UnexpectedError;
            }
        }

        /// <summary>
        /// Uploads the new actions to our database. We need to send the server our 
        /// actions and then get the response to update our own database properly
        /// </summary>
        /// <param name="userContent">Content of the user.</param>
        /// <param name="newList">New list.</param>
        /// <param name="modList">Mod list.</param>
        /// <param name="delList">Del list.</param>
        /// <returns></returns>
        private StatusCode UploadNewActions(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress
            , IConfiguration config
            , IMetaUserContent metaUserContent
            , IUserContent userContent
            , IUser user
            , Dictionary<Guid, IList<IMetaActions>> newList
            , Dictionary<Guid, IList<IMetaActions>> modList
            , Dictionary<Guid, IList<IMetaActions>> delList
            , HashSet<TableName> updatedTables
            )
        {
            // Private download-then-retry step. It fetches all server rows changed since the last
            // sync, merges them with the local state and applies them. Then it calls
            // RecursiveUploadAttempts again with the same action lists.
            if (updatedTables == null)
            {
                throw new ArgumentNullException("updatedTables");
            }

            int globalCounter = 0;
            // Row references are keyed per table. A row appears at most once per set and table,
            // and later data for the same reference overwrites earlier data.
            Dictionary<TableName, Dictionary<Guid, IUCDataRow>> instructionSetInsert = new Dictionary<TableName, Dictionary<Guid, IUCDataRow>>();
            Dictionary<TableName, Dictionary<Guid, IUCDataRow>> instructionSetUpdate = new Dictionary<TableName, Dictionary<Guid, IUCDataRow>>();
            Dictionary<TableName, Dictionary<Guid, IUCDataRow>> instructionSetDelete = new Dictionary<TableName, Dictionary<Guid, IUCDataRow>>();

            Stopwatch sw;
            try
            {
                IVersionInfoLocal version = config.VersionInfo[downloadInfo.VersionId];
                sw = new Stopwatch();
                sw.Start();
                // The session GUID is parsed from the user. A malformed value throws
                // FormatException, which the general catch turns into UnexpectedError after
                // restoring the actions.
                var response = this.channel.RequestUCDownload(this.channel.ProtocolId, version.VersionRef, Guid.Parse(user.SessionUID)
                   , config.VersionLicenseInfo[version.Id].LastUCSync, out StatCode stat, out UserSessionStatusValues sessionStatus);
                sw.Stop();
                this.logger.Info($"Call to command RequestUCDownload for new version took {sw.ElapsedMilliseconds}");
                if (response == null)
                {
                    throw new WebException("IRequestUCDownloadResponse was empty");
                }
                LogResponse("RequestUCDownload", response.Status);


                // Progress uses two units per downloaded row: one while sorting the row into an
                // instruction set, and the rest spread over the apply calls. For example, 50
                // changed rows give a total of 100.
                int totalRows = (2 * GetUcUpdateTotalSize(response));

                // Sends an initial zero progress, subject to the 500 ms throttle, before the
                // status is checked.
                this.ReportUcDownload(downloadInfo, progress, 0, totalRows);

                if (response.Status == StatusCode.InvalidVersionRefDetected)
                {
                    foreach (var itm in delList.Values)
                    {
                        this.RevertMetaActions(itm, metaUserContent);
                    }

                    foreach (var itm in modList.Values)
                    {
                        this.RevertMetaActions(itm, metaUserContent);
                    }

                    foreach (var itm in newList.Values)
                    {
                        this.RevertMetaActions(itm, metaUserContent);
                    }
                    return StatusCode.InvalidVersionRefDetected;
                }
                if (response.Status == StatusCode.OK)
                {
                    Stopwatch swDownload = new Stopwatch();
                    swDownload.Start();
                    // Snapshot of the user-content guids that exist locally before any change. It
                    // decides whether a downloaded row becomes an update or an insert.
                    var existingGuids = userContent.GetExistingUCGuids().ToList();

                    Action<int, int> progressUpdater;
                    //Add Download
                    foreach (var table in response.NewRows)
                    {
                        foreach (var data in table.Rows)
                        {
                            //For debugging purposes
                            this.logger.DebugFormat("Guid:{0}\t act:INS\t table:{1}", data.RowReference, table.TableReference);
                            // A row the server sends as new while the local state has only a
                            // modify action for it is logged as a conflict. It is still processed
                            // normally.
                            if (!delList.ContainsKey(data.RowReference) && modList.ContainsKey(data.RowReference) && !newList.ContainsKey(data.RowReference))
                            {
                                this.logger.ErrorFormat("Conflict on {0}  as new AnnotationType and as modifed {1}", data.RowReference, string.Join(",", modList[data.RowReference].Select(x => x.ActionType)));
                            }
                            // Rows already present locally go to the update set, others to the
                            // insert set. A repeated reference counts two units, a first
                            // occurrence counts one.
                            if (this.UpdatedOrAdded(existingGuids.Contains(data.RowReference) ? instructionSetUpdate : instructionSetInsert, table.TableReference, data))
                            {
                                globalCounter++;
                            }
                            globalCounter++;
                            this.ReportUcDownload(downloadInfo, progress, globalCounter, totalRows);
                        }
                    }
                    foreach (var table in response.ModifiedRows)
                    {
                        foreach (var data in table.Rows)
                        {
                            //If we appear on the modified as not existing locally, treat as update on the final colection from now on
                            if (this.ContainsKeys(instructionSetInsert, table.TableReference, data))
                            {
                                //for every instruction on the update, if we already have it on the inside, apply the lasted version of it. 
                                instructionSetInsert[table.TableReference][data.RowReference] = data;
                                globalCounter++;
                            }
                            //If we are going to insert it, try to replace modified content, because there is no need to alter anything
                            else if (this.UpdatedOrAdded(existingGuids.Contains(data.RowReference) ? instructionSetUpdate : instructionSetInsert, table.TableReference, data))
                            {
                                globalCounter++;
                            }
                            globalCounter++;
                            this.ReportUcDownload(downloadInfo, progress, globalCounter, totalRows);
                        }
                    }
                    //When it comes to deleted, we know that if we have them on this collection i shall remove on any place.
                    foreach (var table in response.DeletedRows)
                    {

                        foreach (var data in table.Rows)
                        {
                            //Don't double count.
                            if (delList.ContainsKey(data.RowReference))
                            {
                                globalCounter++;
                            }
                            // When the server deleted a row the user only modified locally,
                            // ExtraDeletionInstruction is called with the delete list and the
                            // row's modify actions, and one more unit is counted.
                            if (!newList.ContainsKey(data.RowReference) && modList.ContainsKey(data.RowReference))
                            {
                                globalCounter++;
                                this.ExtraDeletionInstruction(delList, ModificationType.Delete, modList[data.RowReference], metaUserContent);
                            }
                            // A locally existing row not yet queued for deletion is added to the
                            // delete set. A row that only exists as a queued insert or update is
                            // removed from that set instead, so it is never written.
                            if (existingGuids.Contains(data.RowReference) && !this.ContainsKeys(instructionSetDelete, table.TableReference, data))
                            {
                                if (this.UpdatedOrAdded(instructionSetDelete, table.TableReference, data))
                                {
                                    globalCounter++;
                                }
                            }
                            else if (this.ContainsKeys(instructionSetInsert, table.TableReference, data))
                            {
                                instructionSetInsert[table.TableReference].Remove(data.RowReference);
                                globalCounter++;
                            }
                            else if (this.ContainsKeys(instructionSetUpdate, table.TableReference, data))
                            {
                                instructionSetUpdate[table.TableReference].Remove(data.RowReference);
                                globalCounter++;
                            }
                            globalCounter++;
                            this.ReportUcDownload(downloadInfo, progress, globalCounter, totalRows);
                        }
                    }
                    HashSet<TableName> modifTables = new HashSet<TableName>();

                    // Every table with an entry in any set is reported as updated. This includes
                    // tables whose rows were later removed from the insert or update set, because
                    // the table's inner dictionary remains.
                    modifTables.UnionWith(instructionSetInsert.Keys);
                    modifTables.UnionWith(instructionSetUpdate.Keys);
                    modifTables.UnionWith(instructionSetDelete.Keys);
                    updatedTables.UnionWith(modifTables);

                    //Calculate how much progress is left to be reported from now own so the last instructions can provide
                    //constant progress.
                    int progressLeft = totalRows - globalCounter;
                    // Counts all rows across the three sets. Its only effect in the callback is to
                    // skip reporting when nothing is to be applied.
                    int totalInstructions = new List<Dictionary<TableName, Dictionary<Guid, IUCDataRow>>>() { instructionSetInsert, instructionSetUpdate, instructionSetDelete }.Sum(instructionSet => instructionSet.Sum(tableRefKv => tableRefKv.Value.Count()));
                    // The counter after the sorting phase, used as the base for each apply-phase
                    // report.
                    var previousCounter = globalCounter;
                    // Maps the apply callbacks onto the remaining progress. The arithmetic reduces
                    // to round(current / total * progressLeft) added to previousCounter. For
                    // example, totalRows 200, previousCounter 120, current 10 of total 20 reports
                    // 120 + 40 = 160. Each of the three apply calls starts again from the same
                    // base.
                    progressUpdater = (current, total) =>
                    {
                        if (total == 0 || totalInstructions == 0)
                        {
                            return;
                        }
                        //First, just report what we'd have to be reporting up to this point, ignoring the new method.
                        globalCounter = previousCounter;
                        //Now we have a value between 0 and total - 1, which is a fraction of the work to be done. I can't sum directly on globalCounter, as it is supppose to start from 0 each instruction set portion
                        double fractionOfAdditionalWork = (((double)current) / (double)total) * totalInstructions;
                        //Fraction now represents the spam caused by all instructions generated by the last operation (insert/Update/Delete). I need to rescale this value from 0 to totalInstructions into a fraction of the progress to be shown. So I divide the proportion by 'totalInstructions', which is the equivalent of saying 100%.
                        //After computing the proportion, I finally multiply by the progressLeft
                        fractionOfAdditionalWork = Math.Round(fractionOfAdditionalWork / totalInstructions * progressLeft);
                        globalCounter += (int)fractionOfAdditionalWork;

                        this.ReportUcDownload(downloadInfo, progress, globalCounter, totalRows);
                        return;
                    };
                    // The sets are applied in the order insert, update, delete. Each call gets the
                    // same callback and is logged first.
                    DescribeCollection(instructionSetInsert, "Insert");
                    userContent.InsertModels(instructionSetInsert, progressUpdater);
                    DescribeCollection(instructionSetUpdate, "Update");
                    userContent.UpdateModels(instructionSetUpdate, progressUpdater);
                    DescribeCollection(instructionSetDelete, "Delete");
                    userContent.DeleteModels(instructionSetDelete, progressUpdater);


                    // The new server timestamp is saved before the retry, so
                    // RecursiveUploadAttempts sends it as the new sync start.
                    config.SetUcSyncTimestamp(response.ServerTimestamp, version.Id);
                    config.VersionLicenseInfo[version.Id].LastUCSync = response.ServerTimestamp;
                    swDownload.Stop();
                    this.logger.Info($"User Content Download process took {swDownload.ElapsedMilliseconds} for {GetUcUpdateTotalSize(response)} rows generating {GetInstructionSetTotalCount(instructionSetInsert)} inserts, {GetInstructionSetTotalCount(instructionSetUpdate)} updates and {GetInstructionSetTotalCount(instructionSetDelete)} deletes");
                    // The retry runs with downloadBeforeUploadInProgress still true, so a second
                    // MetaActionNotFound restores the actions instead of downloading again.
                    return RecursiveUploadAttempts(downloadInfo, progress, config, metaUserContent, userContent, user, newList, modList, delList, updatedTables);
                }
                else
                {
                    // Any download status other than OK or InvalidVersionRefDetected restores the
                    // actions and is returned to the caller.
                    foreach (var itm in delList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }

                    foreach (var itm in modList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }
                    foreach (var itm in newList.Values)
                    {
                        RevertMetaActions(itm, metaUserContent);
                    }
                    return response.Status;
                }
            }
            catch (WebException wex)
            {
                this.logger.Error("WebException Channel.GetActionTables: " + wex.Message, wex);
                foreach (IList<IMetaActions> itm in delList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in modList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in newList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }
                return StatusCode.UCUploadServiceStatusCodeInvalid;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message + "||" + ex.StackTrace, ex);
                foreach (IList<IMetaActions> itm in delList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in modList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }

                foreach (IList<IMetaActions> itm in newList.Values)
                {
                    this.RevertMetaActions(itm, metaUserContent);
                }
                return StatusCode.UnexpectedError;
            }
        }

        /// <summary>
        /// Writes one log line per table with the number of queued operations, or a warning for an
        /// empty set. Errors are logged and swallowed so logging cannot stop the apply steps.
        /// </summary>
        private void DescribeCollection(Dictionary<TableName, Dictionary<Guid, IUCDataRow>> finalColl, string op)
        {
            try
            {
                this.logger.Info($"==================Operation of this collection set is {op.ToUpper()}==================");
                if (finalColl.Count == 0)
                {
                    this.logger.Warn("THE COLLECTION IS EMPTY");
                }
                else
                {
                    foreach (var item in finalColl)
                    {
                        this.logger.InfoFormat("Collection contains {0} {1} operations for the table {2}", item.Value.Keys.Count, op.ToUpper(), item.Key.ToString().ToUpper());
                    }
                }
                this.logger.Info($"========END OF COLLECTION {op.ToUpper()}==========");
            }
            catch (Exception ex)
            {
                this.logger.Error("Could not describe collection.", ex);
            }
        }
        #endregion
        #endregion

        #region AvailableTitles
        /// <summary>
        /// Requests the next batch of a publisher's titles. The batch is sent as JSON bytes, and
        /// status and publisher info come back from the server response.
        /// </summary>
        public ISubscribedPublisherInfo FlowNextNAvailableTitles(Guid pubRef, ObdevexBatch batch, out StatusCode status)
        {
            status = StatusCode.Undefined;

            SubscribedPublisherInfo bm = new();

            // Serialization happens before the try block, so its exceptions reach the caller
            // instead of becoming UnexpectedError.
            var ms = new MemoryStream();
            JsonSerializer.Serialize(ms, batch);
            byte[] bytes = ms.ToArray();
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var rs = this.channel.GetNextNTitlesRequest(this.channel.ProtocolId, this.Session, pubRef, bytes, out StatCode stat);
                sw.Stop();
                logger.Info($"Call to command PublisherTitlesRequest took {sw.ElapsedMilliseconds}");
                status = rs.Status;
                // The publisher is taken only when both the transport code and the response status
                // are OK. If the transport failed but the status was OK, status is OK and the
                // empty info object is returned.
                if (stat == StatCode.Ok && rs.Status == StatusCode.OK)
                {
                    bm = (rs.Publisher as SubscribedPublisherInfo)!;
                }
                else if (rs.Status != StatusCode.OK && rs.Status != StatusCode.DEFAULT)
                {
                    Service.Log.Error("Could not sync available titles for publisher ref " + pubRef.ToString() + ". Status was " + status.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error("Available titles request failed ", ex);
                status = StatusCode.UnexpectedError;
            }

            return bm!;
        }
        #endregion
        /// <summary>
        /// Asks the server to delete the history of the given version reference and returns the
        /// server's status. Any exception, such as a null response, is logged and becomes
        /// UCUploadServiceStatusCodeInvalid.
        /// </summary>
        public StatusCode DeleteHistory(Guid versionRef)
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var response = this.channel.DeleteHistoryRequest(this.channel.ProtocolId, this.Session, versionRef, out StatCode stat, out UserSessionStatusValues sessionStatus);
                sw.Stop();

                Service.Log.InfoFormat("DeleteHistory request took {0} ms", sw.ElapsedMilliseconds);

                return response.Status;
            }
            catch (Exception ex)
            {
                Service.Log.Error("Could not delete history. Exception was: ", ex);
                return StatusCode.UCUploadServiceStatusCodeInvalid;
            }



        }
        #endregion
    }
}
