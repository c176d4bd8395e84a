/*
 * Wraps several server calls made through `channel`, each timed with a Stopwatch and logged.
 * GetUpdateData downloads serialized instruction sets between two version refs and replays them in
 * order, letting inserts, deletes and resurrects for the same row and table cancel or replace each
 * other. It then folds what remains into one collection. The migration checks fetch migratable
 * content for an old and a new version and push the old version's extra deletions to the server.
 * They then report whether any old new or modified row is still absent from the new version.
 * PutLogs joins rotated log files, an optional comment and environment banners, and uploads them.
 */
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.sqlitenet.MetaUserContent;
using RALROZA.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace RALROZA.Presenters.Default
{
	public partial class SyncManager : ISyncManager
	{
		/// <summary>
		/// Forwards to the overload that also reports changed tables and discards that out value.
		/// </summary>
		public StatusCode UploadNewActions(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, IConfiguration config, IMetaUserContent metaUserContent, IUserContent userContent, IUser user, List<IMetaActions> endList = null, List<IMetaActions> initialList = null)
		{
			IEnumerable<TableRef> changedTables;
			return UploadNewActions(downloadInfo, progress, config, metaUserContent, userContent, user, out changedTables, endList, initialList);
		}

		/// <summary>
		/// Groups actions per UC guid, creating the list the first time a guid appears; duplicate
		/// actions are appended, not merged.
		/// </summary>
		private void AddMetaAction(Dictionary<Guid, IList<IMetaActions>> dict, Guid ucGuid, IMetaActions action)
		{
			if (!dict.ContainsKey(ucGuid))
			{
				dict.Add(ucGuid, new List<IMetaActions>());
			}
			dict[ucGuid].Add(action);
		}

		/// <summary>
		/// Returns true only when target is non-null, has a non-null entry for table, and that
		/// entry holds data.RowReference; a null target or a missing table gives false.
		/// </summary>
		private bool ContainsKeys(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> target, TableRef table, IUCDataRow data)
		{
			if (target != null && target.ContainsKey(table) && target[table] != null)
			{
				return target[table].ContainsKey(data.RowReference);
			}
			return false;
		}

		/// <summary>
		/// Builds one action of actionType per source, reusing the source's serialized UC and guid,
		/// and files it under that guid in destination.
		/// </summary>
		private void ExtraDeletionInstruction(Dictionary<Guid, IList<IMetaActions>> destination, ModificationType actionType, IList<IMetaActions> sources, IMetaUserContent userMetaContent)
		{
			foreach (IMetaActions source in sources)
			{
				IMetaActions deletionAction = userMetaContent.BuildMetaAction(source, source.SerializedUC, source.UCGuid, actionType);
				// Clears the Id so the built action does not carry the Id of its source.
				deletionAction.Id = 0;
				AddMetaAction(destination, source.UCGuid, deletionAction);
			}
		}

		/// <summary>
		/// Sums the row counts of every table; an empty dictionary gives 0.
		/// </summary>
		public int GetInstructionSetTotalCount(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> target)
		{
			int total = 0;
			foreach (KeyValuePair<TableRef, Dictionary<Guid, IUCDataRow>> entry in target)
			{
				total += entry.Value.Count;
			}
			return total;
		}

		/// <summary>
		/// Counts rows across all three lists, e.g. 2 deleted, 3 modified and 1 new row give 6.
		/// </summary>
		public int GetUcUpdateTotalSize(IRequestUCDownloadResponse response)
		{
			return response.DeletedRows.Sum((IUCTableRows x) => x.Rows.Count()) + response.ModifiedRows.Sum((IUCTableRows x) => x.Rows.Count()) + response.NewRows.Sum((IUCTableRows x) => x.Rows.Count());
		}

		public IUpdateInstructionCollection GetUpdateData(Guid oldBookRef, Guid newBookRef)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			IRequestUpdateResponse requestUpdateResponse = channel.UpdateRequest(channel.ProtocolId, Session, oldBookRef, newBookRef, out StatCode status, out UserSessionStatusValues userSessionStatus);
			stopwatch.Stop();
			logger.Info($"Call to command UpdateRequest took {stopwatch.ElapsedMilliseconds}");
			// A failed status or absent instruction sets yields null rather than an empty
			// collection.
			if (requestUpdateResponse.Status != StatusCode.Success || requestUpdateResponse.InstructionSets == null)
			{
				return null;
			}
			Dictionary<int, Dictionary<TableRef, IUpdateInstruction>> inserted = new Dictionary<int, Dictionary<TableRef, IUpdateInstruction>>();
			Dictionary<int, Dictionary<TableRef, IUpdateInstruction>> resurrected = new Dictionary<int, Dictionary<TableRef, IUpdateInstruction>>();
			Dictionary<int, Dictionary<TableRef, IUpdateInstruction>> deleted = new Dictionary<int, Dictionary<TableRef, IUpdateInstruction>>();
			// If the server's path does not start at oldBookRef, it runs the other way. The sets
			// are then walked in reverse and the Inserted and Deleted roles are swapped, so a row
			// marked Inserted is treated as a deletion.
			bool startsAtOldVersion = requestUpdateResponse.StartingVersionRef == oldBookRef;
			UpdateAction deleteAction = (startsAtOldVersion ? UpdateAction.Deleted : UpdateAction.Inserted);
			UpdateAction insertAction = (startsAtOldVersion ? UpdateAction.Inserted : UpdateAction.Deleted);
			if (!startsAtOldVersion)
			{
				requestUpdateResponse.InstructionSets = requestUpdateResponse.InstructionSets.Reverse();
			}
			foreach (byte[] instructionSet in requestUpdateResponse.InstructionSets)
			{
				// Sets that do not deserialize to an instruction collection are skipped.
				IUpdateInstructionCollection instructions = channel.SerializerTool.Deserialize(TableRef.UpdateInstructionCollection, instructionSet) as IUpdateInstructionCollection;
				if (instructions == null)
				{
					continue;
				}
				// Within each set, inserts are handled first, then resurrects, then deletes. Spine
				// rows are ignored in all three. An insert after a pending delete for the same row
				// and table cancels the delete. Otherwise it drops any pending resurrect and is
				// recorded as an insert.
				foreach (IUpdateInstruction insertInstruction in instructions[insertAction])
				{
					if (insertInstruction.TableId != TableRef.Spine)
					{
						if (deleted.ContainsKey(insertInstruction.rowTargetId) && deleted[insertInstruction.rowTargetId].ContainsKey(insertInstruction.TableId))
						{
							deleted[insertInstruction.rowTargetId].Remove(insertInstruction.TableId);
						}
						else
						{
							if (resurrected.ContainsKey(insertInstruction.rowTargetId) && resurrected[insertInstruction.rowTargetId].ContainsKey(insertInstruction.TableId))
							{
								resurrected[insertInstruction.rowTargetId].Remove(insertInstruction.TableId);
							}
							InsertAction(inserted, insertInstruction);
						}
					}
				}
				// A resurrect is dropped while a delete is pending for that row and table;
				// otherwise it replaces a pending insert.
				foreach (IUpdateInstruction resurrectInstruction in instructions[UpdateAction.Resurrect])
				{
					if (resurrectInstruction.TableId != TableRef.Spine)
					{
						if (!deleted.ContainsKey(resurrectInstruction.rowTargetId) || !deleted[resurrectInstruction.rowTargetId].ContainsKey(resurrectInstruction.TableId))
						{
							if (inserted.ContainsKey(resurrectInstruction.rowTargetId) && inserted[resurrectInstruction.rowTargetId].ContainsKey(resurrectInstruction.TableId))
							{
								inserted[resurrectInstruction.rowTargetId].Remove(resurrectInstruction.TableId);
							}
							InsertAction(resurrected, resurrectInstruction);
						}
					}
				}
				// A delete cancels a pending resurrect. Against a pending insert it removes the
				// insert and records a resurrect carrying the delete's ids. For example, row 7
				// inserted in one set and deleted in a later one ends in resurrected[7]. With
				// nothing pending, it is recorded as a delete.
				foreach (IUpdateInstruction deleteInstruction in instructions[deleteAction])
				{
					if (deleteInstruction.TableId == TableRef.Spine)
					{
						continue;
					}
					if (resurrected.ContainsKey(deleteInstruction.rowTargetId) && resurrected[deleteInstruction.rowTargetId].ContainsKey(deleteInstruction.TableId))
					{
						resurrected[deleteInstruction.rowTargetId].Remove(deleteInstruction.TableId);
					}
					else if (inserted.ContainsKey(deleteInstruction.rowTargetId) && inserted[deleteInstruction.rowTargetId].ContainsKey(deleteInstruction.TableId))
					{
						inserted[deleteInstruction.rowTargetId].Remove(deleteInstruction.TableId);
						InsertAction(resurrected, deleteInstruction);
					}
					else
					{
						InsertAction(deleted, deleteInstruction);
					}
				}
			}
			// The output collection is made by deserializing an empty byte array. If that returns
			// null, every AddAction is skipped and null is returned.
			IUpdateInstructionCollection mergedInstructions = channel.SerializerTool.Deserialize(TableRef.UpdateInstructionCollection, new byte[0]) as IUpdateInstructionCollection;
			// Survivors are added as inserts, then deletes, then resurrects; inner dictionaries
			// emptied by cancellation add nothing.
			foreach (Dictionary<TableRef, IUpdateInstruction> tableInstructions in inserted.Values)
			{
				foreach (KeyValuePair<TableRef, IUpdateInstruction> entry in tableInstructions)
				{
					mergedInstructions?.AddAction(UpdateAction.Inserted, entry.Value.rowTargetId, entry.Value.rowSourceId, entry.Value.TableId);
				}
			}
			foreach (Dictionary<TableRef, IUpdateInstruction> tableInstructions in deleted.Values)
			{
				foreach (KeyValuePair<TableRef, IUpdateInstruction> entry in tableInstructions)
				{
					mergedInstructions?.AddAction(UpdateAction.Deleted, entry.Value.rowTargetId, entry.Value.rowSourceId, entry.Value.TableId);
				}
			}
			foreach (Dictionary<TableRef, IUpdateInstruction> tableInstructions in resurrected.Values)
			{
				foreach (KeyValuePair<TableRef, IUpdateInstruction> entry in tableInstructions)
				{
					mergedInstructions?.AddAction(UpdateAction.Resurrect, entry.Value.rowTargetId, entry.Value.rowSourceId, entry.Value.TableId);
				}
			}
			return mergedInstructions;
		}

		/// <summary>
		/// Gathers the distinct RowReference values of new, modified and deleted rows for one
		/// version. A null response, including one of another type turned null by the `as` cast,
		/// throws ArgumentException, and so does a non-success status.
		/// </summary>
		public HashSet<Guid> GetUcIdentifiers(Guid versionRed)
		{
			HashSet<Guid> identifiers = new HashSet<Guid>();
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			RequestMigratableUCResponse requestMigratableUCResponse = channel.RequestMigratableUCDownload(channel.ProtocolId, versionRed, Session, out StatCode status, out UserSessionStatusValues userSessionStatus) as RequestMigratableUCResponse;
			stopwatch.Stop();
			logger.Info($"Call to command RequestMigratableUCDownload took {stopwatch.ElapsedMilliseconds}");
			if (requestMigratableUCResponse != null && requestMigratableUCResponse.Status == StatusCode.Success)
			{
				identifiers.UnionWith(requestMigratableUCResponse.NewRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				identifiers.UnionWith(requestMigratableUCResponse.ModifiedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				identifiers.UnionWith(requestMigratableUCResponse.DeletedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				return identifiers;
			}
			if (requestMigratableUCResponse == null)
			{
				throw new ArgumentException("Could not reach SS to fetch identifiers. Response was null.");
			}
			throw new ArgumentException(string.Concat("Could not reach SS to fetch identifiers. Status was ", requestMigratableUCResponse.Status.ToString()));
		}

		/// <summary>
		/// Both versions are requested before either response is checked. Any null or non-success
		/// response throws ArgumentException, which the catch logs with both version refs and
		/// rethrows.
		/// </summary>
		public bool IsMigrationAvailable(Guid oldVersion, Guid newVersion, out IRequestMigratableUCDownloadResponse newVerResponse)
		{
			// Assigned first so the out parameter is set on every path.
			newVerResponse = null;
			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				RequestMigratableUCResponse requestMigratableUCResponse = channel.RequestMigratableUCDownload(channel.ProtocolId, oldVersion, Session, out StatCode status, out UserSessionStatusValues userSessionStatus) as RequestMigratableUCResponse;
				stopwatch.Stop();
				logger.Info($"Call to command RequestMigratableUCDownload for old version took {stopwatch.ElapsedMilliseconds}");
				stopwatch.Restart();
				newVerResponse = channel.RequestMigratableUCDownload(channel.ProtocolId, newVersion, Session, out status, out userSessionStatus) as RequestMigratableUCResponse;
				stopwatch.Stop();
				logger.Info($"Call to command RequestMigratableUCDownload for new version took {stopwatch.ElapsedMilliseconds}");
				if (requestMigratableUCResponse == null)
				{
					throw new ArgumentException("Server communication failed. OldVersion response was null");
				}
				if (newVerResponse == null)
				{
					throw new ArgumentException("Server communication failed. NewVersion response was null");
				}
				if (requestMigratableUCResponse.Status != StatusCode.Success || newVerResponse.Status != StatusCode.Success)
				{
					throw new ArgumentException($"Server communication failed. OldVersion Status was: {requestMigratableUCResponse.Status.ToString()} and NewVersion Status was: {newVerResponse.Status.ToString()}.");
				}
				return IsMigrationAvailable(requestMigratableUCResponse, newVerResponse);
			}
			catch (Exception ex)
			{
				Service.Log.ErrorFormat("There was an error fetching the migrateable content for one or both versions. Error was: {0}. Versions were: {1} and {2}", ex.Message, oldVersion.ToString(), newVersion.ToString());
				throw;
			}
		}

		/// <summary>
		/// Same as the two-version overload, but reuses an already fetched new-version response and
		/// requests only the old one.
		/// </summary>
		public bool IsMigrationAvailable(Guid oldVersion, IRequestMigratableUCDownloadResponse newVersionResponse)
		{
			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				RequestMigratableUCResponse requestMigratableUCResponse = channel.RequestMigratableUCDownload(channel.ProtocolId, oldVersion, Session, out StatCode status, out UserSessionStatusValues userSessionStatus) as RequestMigratableUCResponse;
				stopwatch.Stop();
				logger.Info($"Call to command RequestMigratableUCDownload for new version took {stopwatch.ElapsedMilliseconds}");
				if (requestMigratableUCResponse == null)
				{
					throw new ArgumentException("Server communication failed. OldVersion response was null");
				}
				if (requestMigratableUCResponse.Status != StatusCode.Success)
				{
					throw new ArgumentException(string.Concat("Server communication failed. OldVersion Status was: ", requestMigratableUCResponse.Status.ToString(), "."));
				}
				return IsMigrationAvailable(requestMigratableUCResponse, newVersionResponse);
			}
			catch (Exception ex)
			{
				Service.Log.ErrorFormat("There was an error fetching the migrateable content. Error was: {0}. Version was: {1}", ex.Message, oldVersion.ToString());
				throw;
			}
		}

		/// <summary>
		/// Decides migration by set difference on row references; every failure is logged and
		/// rethrown.
		/// </summary>
		private bool IsMigrationAvailable(IRequestMigratableUCDownloadResponse oldVersionResponse, IRequestMigratableUCDownloadResponse newVersionResponse)
		{
			HashSet<Guid> newVersionRows = new HashSet<Guid>();
			HashSet<Guid> oldVersionRows = new HashSet<Guid>();
			try
			{
				// The new version's rows include its deletions, while the old version's rows are
				// only its new and modified ones.
				HashSet<Guid> newVersionDeleted = new HashSet<Guid>(newVersionResponse.DeletedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				HashSet<Guid> oldVersionDeleted = new HashSet<Guid>(oldVersionResponse.DeletedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				newVersionRows.UnionWith(newVersionResponse.NewRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				newVersionRows.UnionWith(newVersionResponse.ModifiedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				newVersionRows.UnionWith(newVersionDeleted);
				oldVersionRows.UnionWith(oldVersionResponse.NewRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				oldVersionRows.UnionWith(oldVersionResponse.ModifiedRows.SelectMany((IUCTableRows x) => x.Rows.Select((IUCDataRow y) => y.RowReference)));
				// Leaves only rows deleted in the old version but not in the new one.
				oldVersionDeleted.ExceptWith(newVersionDeleted);
				if (oldVersionDeleted.Any())
				{
					MetaUserContent userMetaContent = new MetaUserContent("", "");
					List<IMetaActions> deleteActions = new List<IMetaActions>();
					foreach (IUCTableRows deletedRow in oldVersionResponse.DeletedRows)
					{
						foreach (IUCDataRow row in deletedRow.Rows)
						{
							if (oldVersionDeleted.Contains(row.RowReference))
							{
								// Each such deleted row becomes a D action with id 0, keeping its
								// table reference and data.
								deleteActions.Add(userMetaContent.BuildMetaAction(0, deletedRow.TableReference, ModificationType.D, row.RowReference, row.Data));
							}
						}
					}
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();
					// Sends the deletions against the new version's ref; a non-success status
					// throws, so migration is not reported on a partial sync.
					IPutUCUploadResponse actionTables = channel.GetActionTables(channel.ProtocolId, Session, newVersionResponse.VersionRef, deleteActions, DateTime.UtcNow, out StatCode status, out UserSessionStatusValues userSessionStatus);
					stopwatch.Stop();
					logger.Info($"Call to command GetActionTables for new version took {stopwatch.ElapsedMilliseconds}");
					if (actionTables.Status != StatusCode.Success)
					{
						throw new ArgumentException($"Could not sync deletes with SS. Status was {actionTables.Status}");
					}
					// Once the deletions are synced, those rows count as present in the new
					// version.
					newVersionRows.UnionWith(oldVersionDeleted);
				}
				// Old rows not found in the new version remain. For example, old {A, B} against
				// new {A} leaves B, so the result is true.
				oldVersionRows.ExceptWith(newVersionRows);
				return oldVersionRows.Any();
			}
			catch (Exception ex)
			{
				Service.Log.ErrorFormat("There was an error consolidating the row responses. Error was: {0}.", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Keeps the first instruction for each row id and table pair; later ones for the same pair
		/// are ignored.
		/// </summary>
		private void InsertAction(Dictionary<int, Dictionary<TableRef, IUpdateInstruction>> target, IUpdateInstruction instruction)
		{
			if (!target.ContainsKey(instruction.rowTargetId))
			{
				target.Add(instruction.rowTargetId, new Dictionary<TableRef, IUpdateInstruction>());
			}
			if (!target[instruction.rowTargetId].ContainsKey(instruction.TableId))
			{
				target[instruction.rowTargetId].Add(instruction.TableId, instruction);
			}
		}

		/// <summary>
		/// Writes the request name and returned status to the info log.
		/// </summary>
		private void LogResponse(string requestName, StatusCode status)
		{
			logger.InfoFormat("Communication - Request: {0} returned with: {1}", new object[2] { requestName, status });
		}

		public StatusCode PutLogs(string pathToLogs, SettingsTarget currentConfig, string comments, Guid publisherRef, bool isFatal)
		{
			// For a non-fatal upload the logger is shut down before the log files are read.
			if (!isFatal)
			{
				Service.Log.Info("Sending logs");
				Service.Log.Debug("Killing LogManager");
				Service.Log.KillLogger();
			}
			// Reads pathToLogs.3, .2 and .1 in that order, then the base file; missing files are
			// skipped.
			int logIndex = 3;
			StringBuilder logContent = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(comments))
			{
				// Caps the comment at 10000 characters, so a 12000-character comment sends only
				// its first 10000.
				int maxCommentLength = 10000;
				logContent.Append("A COMMENT WAS PROVIDED IN THIS PUTLOGS: \n" + comments.Substring(0, (comments.Length > maxCommentLength) ? maxCommentLength : comments.Length));
				logContent.Append("\n--- END OF COMMENTS ---\n");
			}
			while (logIndex >= 1)
			{
				string rotatedLogPath = pathToLogs + "." + logIndex;
				if (File.Exists(rotatedLogPath))
				{
					logContent.AppendLine(File.ReadAllText(rotatedLogPath));
				}
				logIndex--;
			}
			if (File.Exists(pathToLogs))
			{
				logContent.AppendLine(File.ReadAllText(pathToLogs));
			}
			// Banners are inserted at position 0, so the last one inserted comes first. A fatal
			// staging upload reads the fatal banner, then the staging banner, then the comment and
			// logs.
			if (currentConfig == SettingsTarget.SERVER_ALPHA || currentConfig == SettingsTarget.LOCAL_DEV)
			{
				logContent.Insert(0, Environment.NewLine + "***THIS SEND LOGS WAS MADE IN A DEBUG ENVIRONMENT AND CAN BE DISREGARDED BY QA.***" + Environment.NewLine);
			}
			if (currentConfig == SettingsTarget.SERVER_STAGING)
			{
				logContent.Insert(0, Environment.NewLine + "***THIS SEND LOGS WAS MADE IN A STAGING ENVIRONMENT AND CAN BE DISREGARDED BY PROD QA.***" + Environment.NewLine);
			}
			if (isFatal)
			{
				logContent.Insert(0, Environment.NewLine + "***THIS CRASH WAS FATAL. APP COULD NOT LAUNCH.***" + Environment.NewLine);
			}
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// Only the status of the PutAppLog response is returned; its out values are not used.
			StatusCode status = channel.PutAppLog(channel.ProtocolId, Session, logContent.ToString(), publisherRef, isFatal, out StatCode statCode, out UserSessionStatusValues userSessionStatus).Status;
			stopwatch.Stop();
			logger.Info($"Call to command PutAppLog for new version took {stopwatch.ElapsedMilliseconds}");
			return status;
		}
	}
}
