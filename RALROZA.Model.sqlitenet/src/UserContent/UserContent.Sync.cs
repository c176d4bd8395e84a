/*
 * UC synchronization: writes the rows another device sent (through the server) into this user
 * content database. Each row arrives as its Guid and the bytes of its model, keyed by table, and is
 * written without recording a meta action (saveAction false), so it is not sent back. Rows are
 * matched by Guid, never by the sender's Id. A row that cannot be read or written is logged and
 * skipped; progress is reported after every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;

namespace RALROZA.Model.sqlitenet.UserContent
{
    public sealed partial class UserContent
    {
        /// <summary>
        /// Annotation types come before the annotations that name them by Guid; deletes walk the
        /// list backwards, so annotations go before their type. Other tables follow in the order
        /// they were given.
        /// </summary>
        private static readonly TableRef[] SyncTableOrder = { TableRef.AnnotationType, TableRef.Annotation, TableRef.Favourite, TableRef.GenericHistoryItem };

        public void InsertModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress)
        {
            ApplyModels("Insert", instructions, false, reportProgress, InsertModel);
        }

        public void UpdateModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress)
        {
            ApplyModels("Update", instructions, false, reportProgress, UpdateModel);
        }

        public void DeleteModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress)
        {
            ApplyModels("Delete", instructions, true, reportProgress, DeleteModel);
        }

        private void ApplyModels(string operationType, Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, bool reverseOrder, Action<int, int> reportProgress, Action<TableRef, IUCDataRow> apply)
        {
            int total = GetNumberOfInstructions(instructions);
            if (instructions == null)
            {
                return;
            }

            var order = reverseOrder ? SyncTableOrder.Reverse().ToList() : SyncTableOrder.ToList();
            var tables = order.Where(instructions.ContainsKey).Concat(instructions.Keys.Where(t => !order.Contains(t))).ToList();

            int current = 0;
            foreach (var table in tables)
            {
                if (instructions[table] == null)
                {
                    continue;
                }
                foreach (var row in instructions[table].Values)
                {
                    try
                    {
                        apply(table, row);
                    }
                    catch (Exception e)
                    {
                        LogDeserializationException(operationType, row, table, e);
                    }
                    current++;
                    ReportInstructionProgress(current, total, reportProgress);
                }
            }
        }

        private void InsertModel(TableRef table, IUCDataRow row)
        {
            switch (table)
            {
                case TableRef.AnnotationType:
                    AddAnnotationType((IAnnotationType)SerializerTool.Deserialize(TableRef.AnnotationType, row.Data), false);
                    break;
                case TableRef.Annotation:
                    var transport = (AnnotationTransport)SerializerTool.Deserialize(TableRef.AnnotationTransport, row.Data);
                    var annotation = (IAnnotation)SerializerTool.Deserialize(TableRef.Annotation, transport.Annotation);
                    var ranges = (transport.Ranges ?? new List<byte[]>())
                        .Select(r => (IAnnotationRange)SerializerTool.Deserialize(TableRef.AnnotationRange, r)).ToList();
                    AddAnnotation(annotation, ranges, false);
                    break;
                case TableRef.Favourite:
                    AddFavourite((IFavourite)SerializerTool.Deserialize(TableRef.Favourite, row.Data), false);
                    break;
                case TableRef.GenericHistoryItem:
                    UpdateHistory((IGenericHistoryItem)SerializerTool.Deserialize(TableRef.GenericHistoryItem, row.Data));
                    break;
                default:
                    _logger?.Error($"UC synchronization: no insert for table {table}, row {row.RowReference} skipped.");
                    break;
            }
        }

        private void UpdateModel(TableRef table, IUCDataRow row)
        {
            switch (table)
            {
                case TableRef.AnnotationType:
                    UpdateAnnotationType((IAnnotationType)SerializerTool.Deserialize(TableRef.AnnotationType, row.Data), false);
                    break;
                case TableRef.Annotation:
                    var transport = (AnnotationTransport)SerializerTool.Deserialize(TableRef.AnnotationTransport, row.Data);
                    var annotation = (Annotation)SerializerTool.Deserialize(TableRef.Annotation, transport.Annotation);
                    // Also resolves the annotation's type Guid to the local type Id.
                    var local = metaUserContent.GetUCObjectByGuid(annotation) as IAnnotation;
                    if (local == null)
                    {
                        _logger?.Error("UC synchronization error during update - Annotation " + annotation.Guid + " not found in db.");
                        return;
                    }
                    annotation.Id = local.Id;
                    UpdateAnnotation(annotation, annotation.Guid, false);
                    break;
                case TableRef.Favourite:
                    UpdateFavourite(SerializerTool.Deserialize(TableRef.Favourite, row.Data), false);
                    break;
                case TableRef.GenericHistoryItem:
                    UpdateHistory((IGenericHistoryItem)SerializerTool.Deserialize(TableRef.GenericHistoryItem, row.Data));
                    break;
                default:
                    _logger?.Error($"UC synchronization: no update for table {table}, row {row.RowReference} skipped.");
                    break;
            }
        }

        /// <summary>
        /// Only the row's Guid is needed: the local row with that Guid is the one removed.
        /// </summary>
        private void DeleteModel(TableRef table, IUCDataRow row)
        {
            switch (table)
            {
                case TableRef.AnnotationType:
                    var type = metaUserContent.GetAnnotationTypeByGuid(row.RowReference);
                    if (type != null)
                    {
                        DeleteAnnotationType(type, false);
                    }
                    break;
                case TableRef.Annotation:
                    var annotation = db.Query<Annotation>(string.Format(GetAnnotaionByGuid, row.RowReference)).FirstOrDefault();
                    if (annotation != null)
                    {
                        DeleteAnnotation(annotation, false);
                    }
                    break;
                case TableRef.Favourite:
                    db.Execute(string.Format(DeleteString, "Favourite", row.RowReference));
                    break;
                case TableRef.GenericHistoryItem:
                    db.Execute(string.Format(DeleteString, "GenericHistoryItem", row.RowReference));
                    break;
                default:
                    _logger?.Error($"UC synchronization: no delete for table {table}, row {row.RowReference} skipped.");
                    break;
            }
        }
    }
}
