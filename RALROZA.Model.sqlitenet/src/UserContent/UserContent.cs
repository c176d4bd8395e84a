/*
 * Stores a reader's user content in a SQLite database through SQLite-net: history entries,
 * favourites, annotations with their ranges, annotation types and form submissions. Most adds,
 * updates and deletes of a syncable row also record a meta action on metaUserContent that holds
 * the row's serialised bytes. The saveAction flag turns that off when the change itself came in
 * from another device. Annotation writes also keep per-type highlight counts in HighlightTypeToDoc
 * and HighlightTypeToTerm through ResolveAnnotationMeta, using metaContent's term list for each
 * document. Rows from other devices are matched by Guid rather than Id, because local Ids are
 * assigned by this database and differ between devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Model;
using SQLite;

using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using RALROZA.Model.Attributes;
using System.Diagnostics;

namespace RALROZA.Model.sqlitenet.UserContent
{
    /// <summary>
    /// Owns one SQLiteConnection, whose use ends with Dispose or Close. metaContent supplies
    /// headers and document terms, and content supplies spine entries. metaUserContent keeps meta
    /// actions and meta notes, and resolves rows by Guid.
    /// </summary>
    public sealed partial class UserContent : IUserContent, IDisposable
    {
        private IMetaContent metaContent;
        private IMetaUserContent metaUserContent;
        private IContent content;

        private const int DEFAULT_HEADER_ID = 1;
        private const int DEFAULT_USER_ID = 1;

        public IConnection GetConnection()
        {
            return db as IConnection;
        }

        /// <summary>
        /// Rolls back any open transaction before closing, so uncommitted work is dropped rather
        /// than kept. db is left non-null, so a later Dispose still runs its own rollback check and
        /// disposes the same connection.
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

        // Path is for where the database exists
        public UserContent(string filePath, string key, IMetaContent metaContent, IMetaUserContent metaUserContent, IContent content, ILogManager logger) : this(SqliteHelper.CreateConnection(filePath, key), metaContent, metaUserContent, content, logger)
        {
        }

        /// <summary>
        /// Turns rows into byte arrays keyed by TableRef for meta actions, and turns bytes back
        /// into rows in UpdateAnnotationGuid. One instance serves every call on this object.
        /// </summary>
        private RowSerializer SerializerTool = new RowSerializer();

        /// <summary>
        /// The connection must be non-null or the constructor throws. Load runs before
        /// SelfReference is set, so a failure in Load leaves SelfReference holding whatever
        /// instance it held before.
        /// </summary>
        public UserContent(SQLiteConnection db, IMetaContent metaContent, IMetaUserContent metaUserContent, IContent content, ILogManager logger)
        {
            this.db = db;
            if (this.db == null)
            {
                throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");
            }
            _logger = logger;
            this.metaContent = metaContent;
            this.metaUserContent = metaUserContent;
            this.content = content;

            Load();

            if (SelfReference == null || SelfReference.db == null)
            {
                SelfReference = this;
            }

        }

        /// <summary>
        /// The finalizer calls Dispose(false), which releases nothing; the connection is rolled
        /// back and disposed only through an explicit Dispose call.
        /// </summary>
        ~UserContent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Replaces the source of headers and document terms; later calls to
        /// GenerateAnnotationRanges and ResolveAnnotationMeta use the new one.
        /// </summary>
        public void SetMetaContent(IMetaContent metaContent)
        {
            this.metaContent = metaContent;
        }

        // Private Members
        private static object[] nullObjectArray = new object[1];
        private SQLiteConnection db = null;
        private ILogManager _logger = null;
        /// <summary>
        /// Static, so it is shared by every UserContent; the constructor sets it only when it is
        /// null or its connection was disposed, so it keeps the first live instance built. The static guid-update handlers always
        /// write through that instance's connection, even when UpdateUserModelGuid is called on a
        /// later instance.
        /// </summary>
        private static UserContent SelfReference = null;

        // Private Functions
        private void Load()
        {
            try
            {
                // CreateTable runs for each table on every load, so an existing database keeps its
                // data while a new one gets the schema. HighlightTypeToDoc, HighlightTypeToTerm,
                // UserTerm and UserFormSubmission are not created here and must already exist when
                // they are written or read.
                db.CreateTable<GenericHistoryItem>();
                db.CreateTable<AnnotationType>();
                db.CreateTable<Annotation>();
                db.CreateTable<AnnotationRange>();
                db.CreateTable<Favourite>();
            }
            catch (Exception ex)
            {
                _logger?.Error("Failed to create UserContent: " + ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Handler for TableRef.Annotation. The model must be an AnnotationTransport; its
        /// Annotation bytes are turned back into an Annotation row and written with Update, which
        /// matches on that row's primary key. The ranges in the transport are not written. Returns
        /// without writing once SelfReference's connection has been disposed.
        /// </summary>
        private static void UpdateAnnotationGuid(IUserModel annotationTransportType)
        {

            if (SelfReference.db == null)
            {
                return;
            }  
            
            SQLiteConnection db = SelfReference.db;
            db.Update    (SelfReference.SerializerTool.Deserialize (TableRef.Annotation, (annotationTransportType as AnnotationTransport).Annotation));
        }

        /// <summary>
        /// Handler for the other tables: the model itself goes to Update, so it must be the mapped
        /// row type and its Id must already match the local row.
        /// </summary>
        private static void GenericUpdateGuid (IUserModel anyUserModel)
        {

            if (SelfReference.db != null)
            {
                SelfReference.db.Update(anyUserModel);
            }
        }

        /// <summary>
        /// Picks a handler from HandledUserModelGuidUpdates by table; when table is NONE, the table
        /// is inferred from the model's interfaces. Example: a Favourite passed with NONE resolves
        /// to TableRef.Favourite and goes to GenericUpdateGuid. An unmapped table is logged and
        /// nothing is written.
        /// </summary>
        public void UpdateUserModelGuid (IUserModel model, TableRef table = TableRef.NONE)
        {


            var bestEffortTable = table == RALROZA.Common.TableRef.NONE ? DeReferenceModelTypes(model) : table; 

            if (HandledUserModelGuidUpdates.ContainsKey (bestEffortTable))
            {
                HandledUserModelGuidUpdates [bestEffortTable].Invoke (model);
                return;
            }

            this._logger.Error ($"Unreconized IUserModel tableref set to {table}\n");
        }

        /// <summary>
        /// Interfaces are checked in a fixed order and the first match wins, so a model that
        /// implements several of them is treated as the earliest one; NONE means no match.
        /// </summary>
        private TableRef DeReferenceModelTypes (IUserModel model)
        {

            if (model is IAnnotationType)
            {
                return TableRef.AnnotationType;
            }
             if (model is IAnnotationTransport)
            {
                return TableRef.Annotation;
            }
            if (model is IGenericHistoryItem)
            {
                return TableRef.GenericHistoryItem;
            }
             if (model is IFavourite)
            {
                return TableRef.Favourite;
            }
            return TableRef.NONE;
        }

        /// <summary>
        /// COUNT(Id) is aliased as Id so SQLite-net can map the single result row onto a
        /// GenericHistoryItem; the count is then read from that object's Id property. Example: 42
        /// history rows give one object with Id 42.
        /// </summary>
        public int GetHistoryItemsCount()
        {
            return db.Query<GenericHistoryItem>("SELECT COUNT(Id) as Id  From GenericHistoryItem").FirstOrDefault().Id;
        }

        /// <summary>
        /// Same counting trick as GetHistoryItemsCount, limited to one HistoryType.
        /// </summary>
        public int GetHistoryItemsCountForType(HistoryType type)
        {
            return db.Query<GenericHistoryItem>("SELECT COUNT(Id) as Id  From GenericHistoryItem WHERE Type = ?", type).FirstOrDefault().Id;
        }
        /// <summary>
        /// Builds a row with a fresh Guid and the local time, inserts it, then records an ADD meta
        /// action with the Id that SQLite-net assigned on insert. Any exception is logged and
        /// rethrown. No transaction is used, so if the meta action fails the row stays inserted.
        /// </summary>
        public IGenericHistoryItem AddHistory(HistoryType historyEventType, int historyObjectReference, string HistoryEventString, string secondaryText = "", string rawData = "", string outspots="", string selector="", bool saveAction = true)
        {
            try
            {
                GenericHistoryItem g = new GenericHistoryItem();
                g.SupplementaryText = HistoryEventString;
                g.SecondaryText = secondaryText;
                g.RawData = rawData;
                g.CreationDate = DateTime.Now;
                g.Guid = Guid.NewGuid();
                g.ObjectId = historyObjectReference;
                g.Type = historyEventType;
                g.Outspots = outspots;
                g.Selector = selector;
                db.Insert(g);


                if (saveAction) {
                    metaUserContent.SetMetaAction(g.Id, TableRef.GenericHistoryItem, ModificationType.ADD, g.Guid, SerializerTool.Serialize(TableRef.GenericHistoryItem,g));
                }

                return g;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred on history item save.", ex);
                throw;
            }
        }

        /// <summary>
        /// Matches by Guid through metaUserContent. An unknown Guid is inserted as a new row. A
        /// known Guid takes the local Id, so Update overwrites the local row rather than whichever
        /// row has the sender's Id. No meta action is recorded.
        /// </summary>
        public IGenericHistoryItem UpdateHistory(IGenericHistoryItem history)
        {
            IGenericHistoryItem exisiting = metaUserContent.GetUCObjectByGuid(history) as IGenericHistoryItem;
            if (exisiting == null)
            {
                db.Insert(history);
            }
            else
            {
                history.Id = exisiting.Id;
                db.Update(history);
            }
            return history;
        }

 		/// <summary>
 		/// Every history row is read through ModelProcessor before DeleteAll empties the table; no
 		/// meta actions are recorded for the deleted rows.
 		/// </summary>
 		public IEnumerable<int> DeleteHistory()
        {
            // Grab all the history items.
            var allHistory = ModelProcessor.Process(db.Query<GenericHistoryItem>(AllHistory).OfType<IGenericHistoryItem>()).ToList();

            // Wipe em out.
            db.DeleteAll<GenericHistoryItem>();

            return null;
        }

        private const string AllHistory = "SELECT * From GenericHistoryItem";
        private const string MostRecentHistory = "SELECT * From GenericHistoryItem ORDER BY CreationDate DESC LIMIT ?";
        /// <summary>
        /// SQLite reads LIMIT a,b as offset a, count b. Example: skip 20 and maxCount 10 return the
        /// 21st to 30th newest rows of that type.
        /// </summary>
        private const string HistoryItemsByType= "SELECT * From GenericHistoryItem WHERE Type = ? ORDER BY CreationDate DESC LIMIT ?,?";
        private const string MostRecentHistoryWithSkip = "SELECT * From GenericHistoryItem ORDER BY CreationDate DESC LIMIT ?,?";


        public List<IGenericHistoryItem> GetTopHistoryList(int maxCount)
        {
            return ModelProcessor.Process(db.Query<GenericHistoryItem>(MostRecentHistory, maxCount).OfType<IGenericHistoryItem>()).ToList();
        }

		public List<IGenericHistoryItem> FetchHistoryItemsByType(HistoryType historyTypeId, int skip, int maxCount)
		{
            return ModelProcessor.Process(db.Query<GenericHistoryItem>(HistoryItemsByType, historyTypeId,skip, maxCount).OfType<IGenericHistoryItem>()).ToList();
        }
        /// <summary>
        /// Paged form of GetTopHistoryList: skip rows are passed over before maxCount rows are
        /// taken, newest first by CreationDate.
        /// </summary>
        public List<IGenericHistoryItem> GetTopHistoryList(int skip ,int maxCount)
        {
            return ModelProcessor.Process(db.Query<GenericHistoryItem>(MostRecentHistoryWithSkip, skip, maxCount).OfType<IGenericHistoryItem>()).ToList();
        }

        // FAVOURITES
        public IList<IFavourite> Favourites
        {
            // The list is read fresh from the Favourite table on every get, and the setter
            // discards what it is given.
            get
            {
                return ModelProcessor.Process(db.Table<Favourite>()).Cast<IFavourite>().ToList();
            }
            set
            {
            }
        }

        public IFavourite GetFavourite(int index)
        {
            return ModelProcessor.Process(db.Find<Favourite>(index));
        }
        private const string SELECT_FIRST_ITEM_FORMAT = "SELECT * FROM {0} ORDER BY Id ASC LIMIT 1";
        /// <summary>
        /// Formats the table name into SELECT_FIRST_ITEM_FORMAT to get the favourite with the
        /// lowest Id; an empty table gives null from FirstOrDefault before ModelProcessor sees it.
        /// </summary>
        public IFavourite GetFirstFavourite()
        {
            return ModelProcessor.Process(db.Query<Favourite>(String.Format(SELECT_FIRST_ITEM_FORMAT, "Favourite")).FirstOrDefault());
        }
        public IFavourite GetFavouriteTemplate()
        {
            return new Favourite();
        }
        /// <summary>
        /// Copies the incoming favourite into a Favourite so that SQLite-net maps the insert to the
        /// Favourite table, whatever the caller's type. The Id assigned on insert is on the
        /// returned copy.
        /// </summary>
        public IFavourite AddFavourite(IFavourite addFave, bool saveAction = true)
        {
            Favourite newFav = new Favourite(addFave);
            db.Insert(newFav);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(newFav.Id, TableRef.Favourite, ModificationType.ADD, newFav.Guid,SerializerTool.Serialize(TableRef.Favourite, newFav));
            }
            return newFav;
        }
        public IFavourite AddFavourite(string name, int docId, int yDocHeight, int yOffset, string rawData, bool saveAction = true)
        {
            Favourite newFav = new Favourite(name, docId, yDocHeight, yOffset, rawData);
            db.Insert(newFav);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(newFav.Id, TableRef.Favourite, ModificationType.ADD, newFav.Guid, SerializerTool.Serialize(TableRef.Favourite, newFav));
            }
            return newFav;
        }

        /// <summary>
        /// Updates by the Id carried in the argument, with no Guid lookup, so it fits only
        /// favourites already local; the IModel overload below matches by Guid. C# picks this
        /// overload whenever the argument's static type is IFavourite.
        /// </summary>
        public void UpdateFavourite(IFavourite Favourite, bool saveAction = true)
        {
            Favourite fav = new Favourite(Favourite);
            db.Update(fav);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(fav.Id, TableRef.Favourite, ModificationType.UPDATE, fav.Guid, SerializerTool.Serialize(TableRef.Favourite, fav));
            }
        }

        /// <summary>
        /// Sync path: the local row is found by Guid and its Id is copied in before Update. A Guid
        /// not known here is logged and ignored.
        /// </summary>
        public void UpdateFavourite(IModel Favourite, bool saveAction = true)
        {
            Favourite fav = new Favourite(Favourite as IFavourite);
            // Early out for when the incoming model set has somehow kicked off an update for an item the client doesn't have.
            // We should never hit this and its a failure, but the best we can do is log it and not crash the app.
            Favourite local = metaUserContent.GetUCObjectByGuid(Favourite) as Favourite;
            if (local == null)
            {
                _logger.Error("UC synchronization error during update - Favourite " + fav?.Guid + " not found in db.");
                return;
            }
            // When we aren't doing an full update but update modifications the Id could be different (due to other devices sending inserts in the past)
            fav.Id = local.Id;

            db.Update(fav);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(fav.Id, TableRef.Favourite, ModificationType.UPDATE, fav.Guid, SerializerTool.Serialize(TableRef.Favourite, fav));
            }
        }

        /// <summary>
        /// Deletes by the local Id found through the Guid, so a favourite that carries another
        /// device's Id still removes the right row; the meta action records that local Id.
        /// </summary>
        public void DeleteFavourite(IFavourite Favourite, bool saveAction = true)
        {
            // When we aren't doing an full update but update modifications the Id could be different (due to other devices sending inserts in the past)
            IFavourite local = (IFavourite)metaUserContent.GetUCObjectByGuid(Favourite);
            if (local == null)
            {
                _logger.Error("Local favourite not found for deletion. Guid was: " + Favourite.Guid.ToString());
                return;
            }

            Favourite fave = new Favourite(Favourite);
			fave.Id = local.Id;

            db.Delete(fave);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(fave.Id, TableRef.Favourite, ModificationType.DELETE, fave.Guid,SerializerTool.Serialize(TableRef.Favourite, fave));
            }
        }

        /// <summary>
        /// Favourites store the header id in DocumentId, so this filter returns every favourite on
        /// that header.
        /// </summary>
        public IEnumerable<IFavourite> GetFavouritesForHeader(int headerId)
        {
            return ModelProcessor.Process(db.Table<Favourite> ().Where(favorite => favorite.DocumentId == headerId).OfType<IFavourite>());
        }

        // Annotations
        public IList<IAnnotation> Annotations
        {
            get
            {
                return ModelProcessor.Process(db.Table<Annotation>()).Cast<IAnnotation>().ToList();
            }
            set
            {
            }
        }

        public IAnnotation GetAnnotation(int id)
        {
            return ModelProcessor.Process(db.Find<Annotation>(id));
        }

        public IAnnotation GetAnnotationTemplate()
        {
            return new Annotation();
        }
        /// <summary>
        /// The annotation must be an Annotation instance. annotation and anno are then the same
        /// object, so the ranges take the new Id from annotation.Id after the insert. The insert,
        /// the ranges, the meta note and the highlight counts run in one transaction. Failures are
        /// logged and rolled back but not rethrown, and null is returned.
        /// </summary>
        public IAnnotation AddAnnotation(IAnnotation annotation, IEnumerable<AnnotationContentRange> ranges, bool saveAction = true)
        {
            Annotation anno = annotation as Annotation;

            // Build up transport in the event where we are syncing
            List<byte[]> annotRanges = new List<byte[]>();
            // Transaction block
            try
            {
                db.BeginTransaction();
                // Let database assign id post insertion
                db.Insert(anno);
                List<AnnotationRange> writtenRanges = new List<AnnotationRange>();

                // Insert ranges
                foreach (AnnotationContentRange range in ranges)
                {
                    writtenRanges.Add(new AnnotationRange(range.Start, range.End, annotation.Id, range.HeaderId));
                }

                foreach (var contentRange in writtenRanges)
                {
                    db.Insert(contentRange);
                }

                // If not forking meta content now would be a fine time to do search
                {
                    // Only a non-blank note gets a meta note, while highlight counts are updated
                    // for every annotation.
                    if (!String.IsNullOrWhiteSpace(anno.Note))
                    {
                        // If existing GUID references conflict with this GUID, then this will throw
                        metaUserContent.SetMetaNote(anno, writtenRanges.OfType<IAnnotationRange>());
                        // ranges are useful here.
                    }

                    ResolveAnnotationMeta(false, writtenRanges.OfType<IAnnotationRange>(), anno.AnnotationTypeId);
                }
                // Complete transaction
                db.Commit();
                // If there aren't matches for the guids in the range list then we have a bad GUID deal.

                // Build up transport
                foreach (var r in writtenRanges)
                {
                    annotRanges.Add(SerializerTool.Serialize(TableRef.AnnotationRange, r));
                }
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Could not add annotation due to {0}", e);
                }
               
                db.Rollback();
                return null;
            }

            // The transport bundles the annotation bytes with each range's bytes, so a single meta
            // action carries everything needed to rebuild the highlight.
            AnnotationTransport annotTransport = new AnnotationTransport();
            annotTransport.Annotation = SerializerTool.Serialize(TableRef.Annotation, anno);
            annotTransport.Ranges = annotRanges;
            if (saveAction)
            {
                metaUserContent.SetMetaAction(anno.Id, TableRef.Annotation, ModificationType.ADD, anno.Guid, SerializerTool.Serialize(TableRef.AnnotationTransport, annotTransport));
            }

            return anno;
        }

        /// <summary>
        /// Decides what happens to the annotation types whose Guids are in value. With saveAnnot
        /// true, each type found locally gets a new Guid and its row is updated directly, with no
        /// meta action. Its annotations are repointed to that Guid and updated with meta actions,
        /// and an ADD action is recorded for the type under the new Guid. With saveAnnot false,
        /// each type found is deleted through DeleteAnnotationType, which also deletes its
        /// annotations. Guids with no local type are skipped.
        /// </summary>
        public void HandleOrphanedAnnotations(bool saveAnnot, HashSet<Guid> value)
        {
            if (saveAnnot)
            {
                //For each Guid, save the annotation.
                foreach (Guid orphanedAnnotTypeGuid in value)
                {
                    IAnnotationType newAnnotType = metaUserContent.GetAnnotationTypeByGuid(orphanedAnnotTypeGuid);
                    if (newAnnotType != null)
                    {
                        newAnnotType.Guid = Guid.NewGuid();
                        db.Update(new AnnotationType(newAnnotType));

                        // Go through Annotations
                        foreach (IAnnotation annot in GetAnnotationsForAnnotationType(newAnnotType.Id))
                        {
                            annot.AnnotationTypeGuid = newAnnotType.Guid;
                            annot.AnnotationTypeId = newAnnotType.Id;

                            UpdateAnnotation(annot, true);
                        }
                        metaUserContent.SetMetaAction(newAnnotType.Id, TableRef.AnnotationType, ModificationType.ADD, newAnnotType.Guid, SerializerTool.Serialize(TableRef.AnnotationType, newAnnotType));
                    }
                }
            }
            else
            {
                //For each Guid, delete the annotation.
                foreach (Guid orphanedAnnotTypeGuid in value)
                {
                    IAnnotationType annotTypeModel = metaUserContent.GetAnnotationTypeByGuid(orphanedAnnotTypeGuid);
                    if (annotTypeModel != null)
                    {
                        DeleteAnnotationType(annotTypeModel, true);
                    }
                }
            }
        }

        /// <summary>
        /// The Guid is compared as text with the PseudoAnnotationTypeGuid column, so a match needs
        /// the stored string in the same form Guid.ToString() writes: lowercase with hyphens.
        /// </summary>
        public IEnumerable<IAnnotation> GetAnnotationsForAnnotationType(Guid annotationTypeGuid)
        {
            string strGuid = annotationTypeGuid.ToString();
            return ModelProcessor.Process(db.Table<Annotation>().Where(type => type.PseudoAnnotationTypeGuid == strGuid)).OfType<IAnnotation>().ToList();
        }

        /// <summary>
        /// Builds the annotation from the stored type found by annotationTypeId, plus the note.
        /// Each range object passed in is changed: its AnnoId is set to the new annotation's Id
        /// before insert. ranges is enumerated again for the meta note, the counts and
        /// serialisation, so those passes see the new AnnoId only when ranges is a materialised
        /// collection. The serialisation loop also casts each element to AnnotationRange. A failure
        /// is logged and rolled back, and null is returned.
        /// </summary>
        public IAnnotation AddAnnotation(string note, int annotationTypeId, IEnumerable<IAnnotationRange> ranges, bool saveAction = true)
        {
            Annotation annot = new Annotation(new AnnotationType(GetAnnotationType(annotationTypeId)), note);

            // Build up transport in the event where we are syncing
            List<byte[]> annotRanges = new List<byte[]>();
            // Transaction block
            try
            {
                db.BeginTransaction();
                // Let database assign id post insertion
                db.Insert(annot);
                foreach (IAnnotationRange range in ranges)
                {
                    range.AnnoId = annot.Id;
                    db.Insert(range);
                }

                // If not forking meta content now would be a fine time to do search
                {
                    if (!String.IsNullOrWhiteSpace(annot.Note))
                    {
                        // If existing GUID references conflict with this GUID, then this will throw
                        metaUserContent.SetMetaNote(annot, ranges.OfType<IAnnotationRange>());
                        // ranges are useful here.
                    }

                    ResolveAnnotationMeta(false, ranges.OfType<IAnnotationRange>(), annot.AnnotationTypeId);
                }

                // Complete transaction
                db.Commit();
                // If there aren't matches for the guids in the range list then we have a bad GUID deal.

                // Build up transport
                foreach (AnnotationRange r in ranges)
                {
                    annotRanges.Add(SerializerTool.Serialize(TableRef.AnnotationRange, r));
                }
            }
            catch (Exception e)
            {

                if (_logger != null)
                {
                    _logger.ErrorFormat("Could not add annotation due to {0}", e);
                }

                db.Rollback();
                return null;
            }

            AnnotationTransport annotTransport = new AnnotationTransport();
            annotTransport.Annotation = SerializerTool.Serialize(TableRef.Annotation, annot);
            annotTransport.Ranges = annotRanges;
            if (saveAction)
            {
                metaUserContent.SetMetaAction(annot.Id, TableRef.Annotation, ModificationType.ADD, annot.Guid, SerializerTool.Serialize(TableRef.AnnotationTransport, annotTransport));
            }

            return annot;
        }

        /// <summary>
        /// Sync path for an annotation from another device. Its type is resolved by
        /// AnnotationTypeGuid to the local type Id, and an exception from that lookup makes the
        /// method return null without writing. Unlike the other overloads, the meta action is
        /// recorded inside the transaction, using the incoming model's Id and serialised bytes
        /// rather than the stored copy.
        /// </summary>
        public IAnnotation AddAnnotation(IAnnotation annotationModel, IEnumerable<IAnnotationRange> ranges, bool saveAction = true)
        {
            Annotation annotDb = new Annotation(annotationModel);
            // resolve AnnotationTypeGuid to Id
            try
            {
                AnnotationType annotType = new AnnotationType(metaUserContent.GetAnnotationTypeByGuid(annotationModel.AnnotationTypeGuid));
                annotDb.AnnotationTypeId = annotType.Id;
            }
            catch (Exception e)
            {
                _logger.Error("Annotation Type not found for annotation", e);
                return null;
            }
           
            try
            {
                db.BeginTransaction();
                // Let database assign id post insertion
                db.Insert(annotDb);
                // Build up transport in the event where we are syncing
                List<byte[]> annotRanges = new List<byte[]>();
                foreach (IAnnotationRange range in ranges.ToList())
                {
                    range.AnnoId = annotDb.Id;
                    db.Insert(range);
                }

                {
                    if (!String.IsNullOrWhiteSpace(annotDb.Note))
                    {
                        // If existing GUID references conflict with this GUID, then this will throw
                        metaUserContent.SetMetaNote(annotDb, ranges.OfType<IAnnotationRange>());
                        // ranges are useful here.
                    }

                    ResolveAnnotationMeta(false, ranges.OfType<IAnnotationRange>(), annotDb.AnnotationTypeId);
                }
                foreach (AnnotationRange r in ranges)
                {
                    annotRanges.Add(SerializerTool.Serialize(TableRef.AnnotationRange, r));
                }
                AnnotationTransport annotTransport = new AnnotationTransport();
                annotTransport.Annotation = SerializerTool.Serialize(TableRef.Annotation, annotationModel);
                annotTransport.Ranges = annotRanges;
                if (saveAction)
                {
                    Console.WriteLine("Saving action");
                    metaUserContent.SetMetaAction(annotationModel.Id, TableRef.Annotation, ModificationType.ADD, annotationModel.Guid, SerializerTool.Serialize(TableRef.AnnotationTransport, annotTransport));
                }
                // Complete transaction
                db.Commit();
            }
            catch (Exception e)
            {

                if (_logger != null)
                {
                    _logger.ErrorFormat("Could not add annotation due to {0}", e);
                }

                db.Rollback();
            }

            // annotDb is returned even when the transaction was rolled back, with whatever Id the
            // insert gave it.
            return annotDb;
        }

        public IAnnotationRange GetAnnotationRangeModel()
        {
            return new AnnotationRange();
        }

        // Generate the ranges required to build up a cross segment highlight
        public IEnumerable<IAnnotationRange> GenerateAnnotationRanges(int firstSegmentId, int firstWordCount, int firstOffset, int secondSegmentId, int secondWordCount, int secondOffset)
        {

            // Points in segments at different spine positions give a partial range in each end
            // segment, plus a whole-document range for every spine entry strictly between them.
            // All ranges carry AnnoId 0 until an AddAnnotation overload sets it. Example: first
            // point at spine 3, word 10 offset 2; second at spine 6, word 4 offset 0. The output
            // is (10,2) to end in the first segment, start to (4,0) in the second, and full ranges
            // for the spine 4 and spine 5 documents.
            List<AnnotationRange> ranges = new List<AnnotationRange>();

            // Multi segment

            if (firstSegmentId != secondSegmentId)
            {

                // spine
                int firstSpine = metaContent.GetHeader(firstSegmentId).SpineId;
                int secondSpine = metaContent.GetHeader(secondSegmentId).SpineId;

                bool firstIsBegin = firstSpine < secondSpine;

                // The segment with the lower spine index is always the start, so when the caller's
                // first point lies later in the spine the two points swap roles. Different
                // segments with equal spine indices take the else branch and get no intermediate
                // ranges.
                if (firstSpine < secondSpine)
                {
                    // First range
                    ranges.Add(new AnnotationRange(new Position (firstWordCount, firstOffset), Position.AbsoluteEnd.Clone(),  0, firstSegmentId)); 

                    // Second Range

                    ranges.Add(new AnnotationRange(Position.AbsoluteStart.Clone (), new Position (secondWordCount, secondOffset),  0, secondSegmentId));

                }
                else
                {
                    // First range
                    ranges.Add(new AnnotationRange(new Position(secondWordCount, secondOffset), Position.AbsoluteEnd.Clone(),  0, secondSegmentId)); 

                    // Second Range
                    ranges.Add(new AnnotationRange(Position.AbsoluteStart.Clone (), new Position (firstWordCount , firstOffset),  0, firstSegmentId));

                }
                // Build all intermediate spines

                
                int startIdx = firstIsBegin ? firstSpine + 1 : secondSpine + 1;
                int stopIdx  = firstIsBegin ? secondSpine    : firstSpine;

                // startIdx and stopIdx exclude both end spines, so adjacent spines such as 3 and 4
                // make this loop run zero times. Clone gives each range its own Position object
                // instead of the shared AbsoluteStart or AbsoluteEnd.
                for (int idx = startIdx; idx < stopIdx; idx++)
                {
                    int docId = content.GetSpine(idx).Document;
                    ranges.Add(new AnnotationRange(Position.AbsoluteStart.Clone(), Position.AbsoluteEnd.Clone(), 0, docId));
                    
                }

                return ranges;
            }
            else
            {
                // Same segment: one range runs from the first point to the second, with no check
                // that the first comes before the second.
                ranges.Add(new AnnotationRange(new Position(firstWordCount, firstOffset), new Position(secondWordCount, secondOffset), 0, firstSegmentId));
            }
            return ranges;
        }

        /// <summary>
        /// The argument must be an Annotation; otherwise the call returns doing nothing. Highlight
        /// counts move from the old type to the new one only when the type differs from the stored
        /// row. The meta note is then deleted, updated or created, and the row is overwritten. A
        /// failure is logged, rolled back and rethrown as a plain Exception, so the original error
        /// appears only in the log.
        /// </summary>
        public void UpdateAnnotation(IAnnotation annotation, bool saveAction = true)
        {
            Annotation anno = annotation as Annotation;
            // Build up transport in the event where we are syncing
            List<byte[]> annotRanges = new List<byte[]>();
            if (anno == null)
            {
                return;
            }
            // Transaction block

            try
            {

                db.BeginTransaction();
                var ranges = GetAnnotationRangesForAnnotation(anno.Id).OfType <IAnnotationRange>();
                Annotation oldAnnot = new Annotation(GetAnnotation(anno.Id));
                if (oldAnnot.AnnotationTypeId != anno.AnnotationTypeId)
                {
                    // Remove meta for old annotation
                    ResolveAnnotationMeta(true, ranges, oldAnnot.AnnotationTypeId);
                    // Add meta for new annotation
                    ResolveAnnotationMeta(false, ranges, anno.AnnotationTypeId);
                }
                db.Commit();

                // GetMetaNote looks up by annotation Id; null means no meta note exists for it
                // yet.
                IMetaNote note = metaUserContent.GetMetaNote(anno.Id);

                // Read before db.Update below, so newAnnot still holds the stored note and type,
                // and the checks further down compare stored values with incoming ones.
                Annotation newAnnot = new Annotation(GetAnnotation(anno.Id));
                // Matches an inline base64 image in the note, either in parentheses or in an img
                // tag. Such notes lose their meta note instead of being indexed, even when they
                // also contain text.
                Regex reg = new Regex(@"(?:\(|<img.+?)data.*image\/.*;base64.*?(?:""\)|\/>)");
                if (anno.Note != null && reg.IsMatch (anno.Note))
                {
                    metaUserContent.DeleteMetaNote(note, newAnnot);
                } else if (string.IsNullOrWhiteSpace(anno.Note))
                {
                    if (note != null)
                    {
                        metaUserContent.DeleteMetaNote(note, newAnnot);
                    }
                }
                else if (note != null)
                {
                    // An existing meta note is rewritten only when the note text or the type
                    // changed; an unchanged annotation leaves it as it is.
                    if (!newAnnot.Note.Equals(anno.Note) || newAnnot.AnnotationTypeId != anno.AnnotationTypeId)
                    {
                        metaUserContent.UpdateMetaNote(note, oldAnnot, anno, ranges);
                    }
                }
                else
                {
                    metaUserContent.SetMetaNote(anno, ranges);
                }

                // Update whole record
                db.Update(anno);

                db.Commit();

                // only generate these if we are saving the action.
                if (saveAction)
                {
                    // These are the stored ranges of the annotation, so the transport always
                    // carries the full current range set even though only the annotation row
                    // changed.
                    foreach (AnnotationRange r in ranges)
                    {
                        annotRanges.Add(SerializerTool.Serialize(TableRef.AnnotationRange, r));
                    }
                    AnnotationTransport annotTransport = new AnnotationTransport();
                    annotTransport.Annotation = SerializerTool.Serialize(TableRef.Annotation, anno);
                    annotTransport.Ranges = annotRanges;
                    metaUserContent.SetMetaAction(anno.Id, TableRef.Annotation, ModificationType.UPDATE, anno.Guid, SerializerTool.Serialize(TableRef.AnnotationTransport, annotTransport));
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("An error was encountered when updating the Annotation: {0}", ex);
                }
                db.Rollback();

                throw new Exception("An error was encountered when updating the Annotation");
            }
        }

        /// <summary>
        /// Same type-count and meta note handling as the other UpdateAnnotation, but without the
        /// inline-image rule. Errors here are logged and rolled back rather than rethrown.
        /// </summary>
        public void UpdateAnnotation(IAnnotation annotation, Guid oldGuid, bool saveAction)
        {

            Annotation anno = annotation as Annotation;
            // Build up transport in the event where we are syncing
            List<byte[]> annotRanges = new List<byte[]>();
            if (anno == null)
            {
                return;
            }
            // Transaction block

            try
            {
   
                // Ranges are read before the transaction opens and are the stored ranges for the
                // annotation's Id.
                var ranges = GetAnnotationRangesForAnnotation(anno.Id).OfType<IAnnotationRange>();

                db.BeginTransaction();
                Annotation oldAnnot = new Annotation(GetAnnotation(anno.Id));
                if (oldAnnot.AnnotationTypeId != anno.AnnotationTypeId)
                {
                    // Remove meta for old annotation
                    ResolveAnnotationMeta(true, ranges, oldAnnot.AnnotationTypeId);
                    // Add meta for new annotation
                    ResolveAnnotationMeta(false, ranges, anno.AnnotationTypeId);
                }


                IMetaNote note = metaUserContent.GetMetaNote(anno.Id);

                Annotation newAnnot = new Annotation(GetAnnotation(anno.Id));
                // Set meta if it doesn't exist else update.
                if (string.IsNullOrWhiteSpace(anno.Note))
                {
                    if (note != null)
                    {
                        metaUserContent.DeleteMetaNote(note, newAnnot);
                    }
                }
                else if (note != null)
                {
                    if (!newAnnot.Note.Equals(anno.Note) || newAnnot.AnnotationTypeId != anno.AnnotationTypeId)
                    {
                        metaUserContent.UpdateMetaNote(note, oldAnnot, anno, ranges);
                    }
                }
                else
                {
                    metaUserContent.SetMetaNote(anno, ranges);
                }

                // Update whole record
                db.Update(anno);
                db.Commit();

                foreach (AnnotationRange r in ranges)
                {
                    annotRanges.Add(SerializerTool.Serialize(TableRef.AnnotationRange, r));
                }
                AnnotationTransport annotTransport = new AnnotationTransport();
                annotTransport.Annotation = SerializerTool.Serialize(TableRef.Annotation, anno);
                annotTransport.Ranges = annotRanges;
                if (saveAction)
                {
                    metaUserContent.SetMetaAction(anno.Id, TableRef.Annotation, ModificationType.UPDATE, anno.Guid, SerializerTool.Serialize(TableRef.AnnotationTransport, annotTransport));
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("An error was encountered when updating the Annotation: {0}", ex);
                }
                db.Rollback();
            }
        }

        /// <summary>
        /// Needs the annotation both by its Id and by its Guid; if either lookup misses, nothing
        /// happens. The stored row found by Id supplies the type whose counts are decremented, and
        /// the Id found by Guid picks the rows removed. Counts, meta note, ranges and the
        /// annotation go in one transaction, and failures are logged and rolled back without
        /// rethrowing.
        /// </summary>
        public void DeleteAnnotation(IAnnotation annotation, bool saveAction = true)
        {
            if (annotation == null)
            {
                return;
            }
            IAnnotation existing = GetAnnotation(annotation.Id);
            if (existing == null)
            {
                return;
            }
            Annotation anno = new Annotation(existing);

            // Early out for when the incoming model set has somehow kicked off an update for an item the client doesn't have.
            // We should never hit this and its a failure, but the best we can do is log it and not crash the app.
            IAnnotation local = metaUserContent.GetUCObjectByGuid(annotation) as IAnnotation;
            if (local == null)
            {
                return;
            }
            // When we aren't doing an full update but update modifications the Id could be different (due to other devices sending inserts in the past)

            anno.Id = local.Id;

            // Transaction block
            try
            {
                db.BeginTransaction();
                // Ranges looked up with the local Id undo exactly the counts they added when the
                // annotation was created.
                var ranges = GetAnnotationRangesForAnnotation(anno.Id).OfType<IAnnotationRange>();
                // Remove meta for annotation
                ResolveAnnotationMeta(true, ranges, anno.AnnotationTypeId);

                metaUserContent.DeleteMetaNote(metaUserContent.GetMetaNote(anno.Id), annotation);

                foreach (AnnotationRange range in ranges)
                {
                    db.Delete(range);
                }
                db.Delete(anno);

                // don't save this if this is a delete from the sync transport
                if (saveAction)
                {
                    metaUserContent.SetMetaAction(anno.Id, TableRef.Annotation, ModificationType.DELETE, anno.Guid,SerializerTool.Serialize(TableRef.Annotation, anno));
                }
                db.Commit();
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Could not delete Annotation due to {0}", e);
                }
                db.Rollback();
            }
        }

        /// <summary>
        /// Records a DELETE meta action for an annotation, favourite or annotation type without
        /// touching their tables; any other model is ignored. Only the annotation branch catches
        /// exceptions, logging them and rolling back the connection.
        /// </summary>
        public void CreateDeleteAction(IModel X)
        {
            if (X is IAnnotation)
            {
                Annotation annotation = new Annotation(X as IAnnotation);

                try
                {
                    metaUserContent.SetMetaAction(annotation.Id, TableRef.Annotation, ModificationType.DELETE, annotation.Guid, SerializerTool.Serialize(TableRef.Annotation, annotation));
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.ErrorFormat("Could not create delete action for annotation {0}", ex);
                    }
                    db.Rollback();
                }
            }
            else if (X is IFavourite)
            {
                Favourite fav = new Favourite(X as IFavourite);
                metaUserContent.SetMetaAction(fav.Id, TableRef.Favourite, ModificationType.DELETE, fav.Guid,SerializerTool.Serialize ( TableRef.Favourite,fav));
            }
            else if (X is IAnnotationType)
            {
                AnnotationType type = new AnnotationType(X as IAnnotationType);
                metaUserContent.SetMetaAction(type.Id, TableRef.AnnotationType, ModificationType.DELETE, type.Guid, SerializerTool.Serialize(TableRef.AnnotationType,type));

            }
        }

        /// <summary>
        /// Filtering on one annotation Id means there is at most one group. Each range is paired
        /// with its annotation and that annotation's type so the caller can draw the highlight.
        /// Ranges whose annotation no longer exists are skipped, and on a query error it logs and
        /// returns an empty or partial list.
        /// </summary>
        public IEnumerable<IRelationAnnotationRange> GetHighlightRangesForAnnotation(int annotationId)
        {
            List<IRelationAnnotationRange> highlightRanges = new List<IRelationAnnotationRange>();
            // Transaction block
            try
            {
                db.BeginTransaction();
                foreach (IGrouping<int, AnnotationRange> group in db.Table<AnnotationRange>().Where(range => range.AnnoId == annotationId).GroupBy(range => range.AnnoId))
                {
                    IAnnotation annot = GetAnnotation(group.Key);
                    if (annot != null)
                    {
                        IAnnotationType annotType = GetAnnotationType(annot.AnnotationTypeId);
                        foreach (AnnotationRange range in group)
                        {
                            highlightRanges.Add(new RelationAnnotationRange(annot, annotType, range.Start, range.End, range.DocId));
                        }
                    }
                }
                db.Commit();
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.WarnFormat("Error encountered when querying for ranges {0}", e);
                }
                db.Rollback();
            }

            return highlightRanges;
        }

        /// <summary>
        /// Same as GetHighlightRangesForAnnotation, but limited to ranges that lie in one header's
        /// document.
        /// </summary>
        public IEnumerable<IRelationAnnotationRange> GetHighlightRangesForAnnotationAndHeader(int headId, int annotationId)
        {
            List<IRelationAnnotationRange> highlightRanges = new List<IRelationAnnotationRange>();
            // Transaction block
            try
            {
                db.BeginTransaction();
                foreach (IGrouping<int, AnnotationRange> group in db.Table<AnnotationRange>().Where(range => range.DocId == headId && range.AnnoId == annotationId).GroupBy(range => range.AnnoId))
                {
                    IAnnotation annot = GetAnnotation(group.Key);
                    if (annot != null)
                    {
                        IAnnotationType annotType = GetAnnotationType(annot.AnnotationTypeId);
                        foreach (AnnotationRange range in group)
                        {
                            highlightRanges.Add(new RelationAnnotationRange(annot, annotType, range.Start, range.End, range.DocId));
                        }
                    }
                }
                db.Commit();
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.WarnFormat("Error encountered when querying for ranges {0}", e);
                }
                db.Rollback();
            }

            return highlightRanges;
        }

        /// <summary>
        /// Works on ranges already in memory, not on the table. It keeps those in headId, groups
        /// them by AnnoId and looks up each annotation and its type, skipping ranges whose
        /// annotation is not stored.
        /// </summary>
        public IEnumerable<IRelationAnnotationRange> GetRelationalRangesForHeader(int headId, IEnumerable<IAnnotationRange> ranges)
        {
            var headerAnnotationRanges = ranges.Where(range => range.DocId == headId);


            List<IRelationAnnotationRange> highlightRanges = new List<IRelationAnnotationRange>();
            foreach (IGrouping<int, IAnnotationRange> group in headerAnnotationRanges.GroupBy(range => range.AnnoId))
            {
                IAnnotation annot = GetAnnotation(group.Key);
                if (annot != null) { 
                    IAnnotationType annotType = GetAnnotationType(annot.AnnotationTypeId);
                    foreach (IAnnotationRange range in group)
                    {
                        highlightRanges.Add(new RelationAnnotationRange(annot, annotType, range.Start, range.End, range.DocId));
                    }
                }
            }
            
            return highlightRanges;
        }

        /// <summary>
        /// Materialised with ToList, so callers that enumerate the result several times, as
        /// UpdateAnnotation does, see one fixed set.
        /// </summary>
        public IEnumerable<IAnnotationRange> GetAnnotationRangesForAnnotation(int annotationId)
        {
            return ModelProcessor.Process(db.Table<AnnotationRange>().Where(range => range.AnnoId == annotationId)).OfType <IAnnotationRange>().ToList();
        }

        /// <summary>
        /// Matches on the integer type Id, while the Guid overload above matches the stored Guid
        /// string.
        /// </summary>
        public IEnumerable<IAnnotation> GetAnnotationsForAnnotationType(int annotationTypeId)
        {
            return ModelProcessor.Process(db.Table<Annotation>().Where(type => type.AnnotationTypeId == annotationTypeId)).OfType<IAnnotation>().ToList();
        }

        /// <summary>
        /// Read fresh on each get; UpdateAnnotationType scans this list to find a type by Guid.
        /// </summary>
        public IList<IAnnotationType> AnnotationTypes
        {
            get
            {
                return ModelProcessor.Process(db.Table<AnnotationType>()).Cast<IAnnotationType>().ToList();
            }
            set
            {
            }
        }

        public IAnnotationType GetAnnotationType(int index)
        {
            return ModelProcessor.Process(db.Find<AnnotationType>(index));
        }

        /// <summary>
        /// Colours are stored with a leading '#': "FF8800" becomes "#FF8800", and "#FF8800" is kept
        /// as it is.
        /// </summary>
        public IAnnotationType AddAnnotationType(string name, string color, bool saveAction = true)
        {
            if (!color.StartsWith("#"))
            {
                color = color.Insert(0, "#");
            }
            AnnotationType annotType = new AnnotationType(name, color);
            db.Insert(annotType);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(annotType.Id, TableRef.AnnotationType, ModificationType.ADD, annotType.Guid,SerializerTool.Serialize (TableRef.AnnotationType,annotType));
            }
            return annotType;
        }

        /// <summary>
        /// Unlike the string overload, the '#' is written into the caller's object before it is
        /// copied and inserted.
        /// </summary>
        public IAnnotationType AddAnnotationType(IAnnotationType annot, bool saveAction = true)
        {
            if (!annot.Color.StartsWith("#"))
            {
                annot.Color = annot.Color.Insert(0, "#");
            }
            AnnotationType annotType = new AnnotationType(annot);
            db.Insert(annotType);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(annotType.Id, TableRef.AnnotationType, ModificationType.ADD, annotType.Guid,SerializerTool.Serialize(TableRef.AnnotationType,annotType));
            }
            return annotType;
        }

        /// <summary>
        /// Normalises the colour on the caller's object, then finds the local type with the same
        /// Guid and takes its Id. The Update therefore hits the local row even when the incoming Id
        /// came from another device. The Guid must already exist locally.
        /// </summary>
        public void UpdateAnnotationType(IAnnotationType annotationType, bool saveAction = true)
        {
            if (!annotationType.Color.StartsWith("#"))
            {
                annotationType.Color = annotationType.Color.Insert(0, "#");
            }
            AnnotationType annotationTypeModel = new AnnotationType(annotationType);
            var existing = AnnotationTypes.FirstOrDefault(X => X.Guid == annotationTypeModel.Guid);
            if (annotationTypeModel.Id != existing.Id)
            {
                annotationTypeModel.Id = existing.Id;
            }
            db.Update(annotationTypeModel);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(annotationTypeModel.Id, TableRef.AnnotationType, ModificationType.UPDATE, annotationTypeModel.Guid,SerializerTool.Serialize(TableRef.AnnotationType ,annotationTypeModel));
            }
        }

        /// <summary>
        /// Finds the local type by Guid, and logs and returns if there is none. Every annotation of
        /// that type is deleted first, each with its own DELETE meta action regardless of
        /// saveAction. Only then is the type row deleted.
        /// </summary>
        public void DeleteAnnotationType(IAnnotationType annotationType, bool saveAction = true)
        {
            var test = metaUserContent.GetAnnotationTypeByGuid (annotationType.Guid);
            if (test == null)
            {
                _logger.Error  ("Annotation type not found, skipping delete for : " + annotationType.Guid.ToString());
                return;
            }
            
            AnnotationType annot = new AnnotationType(annotationType);
            annot.Id = test.Id;

            // Handle Annotation for delete
            foreach (Annotation annotation in GetAnnotationsForAnnotationType(annot.Id))
            {
                DeleteAnnotation(annotation, true);
            }

            // Delete type
            db.Delete(annot);
            if (saveAction)
            {
                metaUserContent.SetMetaAction(annot.Id, TableRef.AnnotationType, ModificationType.DELETE, annot.Guid,SerializerTool.Serialize(TableRef.AnnotationType,annot));
            }
        }

        /// <summary>
        /// Every highlight in one header's document, grouped by annotation so that each annotation
        /// and its type are fetched once. Ranges of missing annotations are skipped.
        /// </summary>
        public IEnumerable<IRelationAnnotationRange> GetHighlightRangesForHeader(int headerId)
        {
            List<IRelationAnnotationRange> highlightRanges = new List<IRelationAnnotationRange>();
            try
            {
                foreach (IGrouping<int, AnnotationRange> group in db.Table<AnnotationRange>().Where(range => range.DocId == headerId).GroupBy(range => range.AnnoId))
                {
                    IAnnotation annot = GetAnnotation(group.Key);
                    if(annot != null)
                    {
                        IAnnotationType annotType = GetAnnotationType(annot.AnnotationTypeId);
                        foreach (AnnotationRange range in group)
                        {
                            highlightRanges.Add(new RelationAnnotationRange(annot, annotType, range.Start, range.End, range.DocId));
                        }
                    }

                }
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.WarnFormat("Error encountered when querying for ranges {0}", e);
                }
                db.Rollback();
            }

            return highlightRanges;
        }

        /// <summary>
        /// For ranges not yet saved: each one is paired with a newly built Annotation and
        /// AnnotationType instead of stored rows, so only the positions and document come from the
        /// input.
        /// </summary>
        public IEnumerable<IRelationAnnotationRange> GetHighlightRangesForNewAnnotation(int newHeaderId, IEnumerable<IAnnotationRange> newRanges)
        {
            List<IRelationAnnotationRange> highlightRanges = new List<IRelationAnnotationRange>();

            foreach (IGrouping<int, IAnnotationRange> group in newRanges.Where(range => range.DocId == newHeaderId).GroupBy(range => range.AnnoId))
            {
                IAnnotation annot = new Annotation();
                if (annot != null)
                {
                    IAnnotationType annotType = new AnnotationType();
                    foreach (IAnnotationRange range in group)
                    {
                        highlightRanges.Add(new RelationAnnotationRange(annot, annotType, range.Start, range.End, range.DocId));
                    }
                }
            }

            return highlightRanges;
        }
   
  

    public IGenericHistoryItem GetHistoryItem(int index)
        {
            return ModelProcessor.Process(db.Find<GenericHistoryItem> (index));
        }

        /// <summary>
        /// Adds (isNegative false) or removes (true) one annotation's share of the highlight counts
        /// for annotationTypeId. Each range changes the per-document count by one. Every term index
        /// it covers in metaContent's term list for that document is tallied, so a term covered
        /// twice counts two. Term totals are written once per term after all ranges. Its writes run
        /// under a savepoint released at the end, so a caller's transaction stays open.
        /// </summary>
        private void ResolveAnnotationMeta(bool isNegative, IEnumerable<IAnnotationRange> annotationRanges, int annotationTypeId)
        {
            string savepoint = db.SaveTransactionPoint();
            Dictionary<int,int> uniqueCountTerms = new Dictionary<int, int>();
            foreach (IAnnotationRange range in annotationRanges)
            {
                IEnumerable<int> documentTermIds = metaContent.GetTermsForDocument(range.DocId);
                // INSERT OR REPLACE with COALESCE works as an upsert: the new Count is the stored
                // Count, or 0 when no row exists, plus the change. Example: stored 3 with
                // isNegative false gives 4; no row gives 1; stored 1 with isNegative true gives 0,
                // and the row stays with Count 0.
                db.Execute(String.Format(@"INSERT OR REPLACE INTO HighlightTypeToDoc (AnnoTypeIdRef,DocIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from HighlightTypeToDoc where (AnnoTypeIdRef = '{0}' AND DocIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );", annotationTypeId, range.DocId, isNegative ? -1 : 1), nullObjectArray);

                // -1 marks an open bound: a start of -1 means the first term and an end of -1 the
                // last. Example: with 10 terms, Start.TermIndex -1 and End.TermIndex 4 count
                // indices 0 to 4, and End.TermIndex -1 counts 0 to 9.
                int startIdx = range.Start.TermIndex == -1 ? 0 : range.Start.TermIndex;
                int endIdx =   range.End.TermIndex == -1 ? documentTermIds.Count() - 1 : range.End.TermIndex;
                if (_logger != null)
                {
                    _logger.DebugFormat("StartIndex {0} EndIndex {1}", startIdx, endIdx);
                }
                // An end past the term list is clamped to the last index and logged; for example,
                // End 12 on 10 terms counts up to index 9.
                if (endIdx >= documentTermIds.Count())
                {
                    endIdx = documentTermIds.Count() - 1;
                    _logger.Error("EndIndex is bigger than DocumentTerms, expecting ArgumentOutOfRange");
                }
                for (int idx = startIdx; idx <= endIdx; idx++)
                {
                    int termId = documentTermIds.ElementAt(idx);
                    if (!uniqueCountTerms.ContainsKey(termId))
                    {
                        uniqueCountTerms.Add(termId, 0);
                    }
                    uniqueCountTerms[termId]++;
                }
            }

            // One upsert per distinct term, with the tallied count negated on removal. Example:
            // term 7 covered by two ranges gets +2 on add and -2 on delete.
            foreach (int key in uniqueCountTerms.Keys){
                    db.Execute(String.Format(@"INSERT OR REPLACE INTO HighlightTypeToTerm (AnnoTypeIdRef,TermIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from HighlightTypeToTerm where (AnnoTypeIdRef = '{0}' AND TermIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );", annotationTypeId, key, isNegative ? -uniqueCountTerms[key]: uniqueCountTerms[key]), nullObjectArray);
                }
            db.Release(savepoint);
        }
        /// <summary>
        /// Maps each syncable table to its handler; a table missing here makes UpdateUserModelGuid
        /// log an error.
        /// </summary>
        private Dictionary<TableRef, Action<IUserModel>> HandledUserModelGuidUpdates = new Dictionary<TableRef, Action<IUserModel>> { { TableRef.AnnotationType, GenericUpdateGuid }, {TableRef.Annotation, UpdateAnnotationGuid}, {TableRef.Favourite, GenericUpdateGuid}, {TableRef.GenericHistoryItem, GenericUpdateGuid } };



        // UC synchronization functions

        private const string GetAnnotaionByGuid = "SELECT * FROM Annotation WHERE PsudoGuid = '{0}'";
        private const string DeleteString = "DELETE FROM '{0}' WHERE PsudoGuid = '{1}'";

        /// <summary>
        /// Collects the Guids of every row in the four synced tables. PsudoGuid is aliased to
        /// PseudoGuid so GuidValue can map it, and the HashSet keeps one copy of any Guid shared
        /// between tables.
        /// </summary>
        public IEnumerable<Guid> GetExistingUCGuids()
        {
            const string GuidOfUCTable = "SELECT PsudoGuid as 'PseudoGuid' FROM {0};";
            HashSet<Guid> guids = new HashSet<Guid>();

            guids.UnionWith(db.Query<GuidValue>(String.Format(GuidOfUCTable,"Favourite")).Select(X => X.Guid));

            guids.UnionWith(db.Query<GuidValue>(String.Format(GuidOfUCTable, "Annotation")).Select(X => X.Guid));

            guids.UnionWith(db.Query<GuidValue>(String.Format(GuidOfUCTable, "AnnotationType")).Select(X => X.Guid));
            guids.UnionWith(db.Query<GuidValue>(String.Format(GuidOfUCTable, "GenericHistoryItem")).Select(X => X.Guid));

            return guids;

        }

        /// <summary>
        /// Returns content terms first, then user terms only for the ids the content store did not
        /// resolve. Example: ids 1, 2 and 3 with content terms 1 and 3 query UserTerm for 2 alone.
        /// If every id resolves, UserTerm is not queried.
        /// </summary>
        public IEnumerable<IIntValuePair> GetUserAndContentTerms(IEnumerable<int> termIds)
        {
            HashSet<int> userTerms = new HashSet<int>(termIds);
            List<IIntValuePair> ret = new List<IIntValuePair>();
            ret.AddRange(metaContent.GetTerms(termIds));
            // only get user terms for the non term set.
            userTerms.ExceptWith(ret.Select(X => X.Id));
            // Have to double query because user content exists in its own ID space and currently shadows content terms. (Id collisions can occur.)
            if (userTerms.Count > 0)
            {

                ret.AddRange(
               db.Query<UserTerm>($"Select * From UserTerm Where Id in ({string.Join(",",userTerms)})").OfType<IIntValuePair>()
               );
            }
            return ret;
        }

        /// <summary>
        /// Reduces each favourite on the header to its Id and vertical position.
        /// </summary>
        public IEnumerable<IContentFavourite> GetContentFavouritesForHeader(int headerId)
        {
            List<IContentFavourite> contentFavourites = new List<IContentFavourite>();
            foreach (IFavourite favourite in GetFavouritesForHeader(headerId))
            {
                contentFavourites.Add(new ContentFavourite() { Id = favourite.Id, YDocHeight = favourite.YDocHeight, YOffset = favourite.YOffset });
            }
            return contentFavourites;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does anything: it rolls back an open transaction, disposes the
        /// connection and sets db to null. With db null, the static guid handlers return without
        /// writing when this instance is SelfReference, and the other methods here cannot run.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && db != null)
            {
                if (db.IsInTransaction)
                {
                    db.Rollback();
                }
                db.Dispose();
                db = null;
            }
        }

        /// <summary>
        /// Inserts a form submission with no read receipt requested and no meta action, so
        /// submissions are not part of the change record. The creation and modification dates come
        /// from two separate DateTime.Now reads.
        /// </summary>
        public IUserFormSubmission AddTip(int segmentId, string data, string schema, string uISchema, int userId, int userFormDefinitionId)
        {
            IUserFormSubmission submission = new UserFormSubmission();
            submission.UserReadReceiptNeeded = false;
            submission.SegmentId = segmentId;
            submission.Submission = data;
            submission.UserId = userId;
            submission.CreationDate = DateTime.Now;
            submission.LastModificationDate = DateTime.Now;
            submission.UserFormDefinitionId = userFormDefinitionId;
            db.Insert(submission);
            return submission;
        }

        /// <summary>
        /// Totals the rows across all tables, counting a null map or a null table entry as 0.
        /// Example: 3 annotation rows and a null favourite entry give 3.
        /// </summary>
        private int GetNumberOfInstructions(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions)
        {
            if (instructions == null)
            {
                return 0;
            }
            return instructions.Sum((KeyValuePair<TableRef, Dictionary<Guid, IUCDataRow>> TableRefKV) => {
               return ( (TableRefKV.Value != null) ? TableRefKV.Value.Count : 0);
            });
        }

        /// <summary>
        /// A null callback is skipped, and any exception the callback throws is logged, so progress
        /// reporting never stops the caller.
        /// </summary>
        private void ReportInstructionProgress(int current, int total, Action<int, int> reportFunc)
        {
            try
            {

                if (reportFunc != null)
                {
                    reportFunc(current, total);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error calling progress report function", e);
            }
        }

        public IRelationAnnotationRange GetRelationAnnotationRangeModel(IAnnotation annotation, IAnnotationType annotationType, IAnnotationRange range)
        {
            return new RelationAnnotationRange(annotation, annotationType, range.Start, range.End, range.DocId);
        }

        /// <summary>
        /// Row data is logged as base64 so binary bytes survive in a text log. Missing data is
        /// logged as null, and a null row gets its own message.
        /// </summary>
        private void LogDeserializationException(String operationType, IUCDataRow row, TableRef tableRef, Exception exception)
        {
            if (row == null)
            {
                _logger.Error(string.Format("UC Content Deserialization Error during {0} in table {1} - {2}", operationType,tableRef, "IUCDataRow row was null" ), exception);
                return;
            }
            String rowData = "null";
            if (row.Data != null)
            {
                rowData = Convert.ToBase64String(row.Data);
            }
            _logger.Error(string.Format("UC Content Deserialization Error during {0} in table {1} - Guid:{2} with data:{3}",operationType,tableRef, row.RowReference, rowData ), exception);
        }
        /// <summary>
        /// Returns the Ids of favourites whose DocumentId is any of heads; the values are joined
        /// into the IN list as literal SQL text.
        /// </summary>
        public IEnumerable<int> GetFavouritesInHeads(IEnumerable<int> heads)
        {
            return ModelProcessor.Process(db.Query<Favourite>($"SELECT * FROM Favourite WHERE DocumentId in ({string.Join(",", heads)})").Select(X => X.Id));
        }

        /// <summary>
        /// An annotation with ranges in several of the headers appears only once because of
        /// Distinct.
        /// </summary>
        public IEnumerable<int> GetAnnotationsInHeads(IEnumerable<int> heads)
        {

            return db.Query<AnnotationRange>($"SELECT * FROM AnnotationRange WHERE DocId in ({string.Join(",", heads)})").Select(X=>X.AnnoId).Distinct();

        }

        /// <summary>
        /// Inside the subquery, both the unqualified DocId and AnnotationRange.DocId refer to the
        /// inner table, so it returns every DocId in endingHeads. The net filter is therefore
        /// ranges whose DocId is in both lists. Example: startingHeads 5,6 and endingHeads 6,7
        /// select the annotations that have a range in document 6.
        /// </summary>
        public IEnumerable<int> GetAnnotationsInHeadRanges(IEnumerable<int> startingHeads, IEnumerable<int> endingHeads)
        {

            return db.Query<AnnotationRange>($"SELECT * FROM " +
                $" AnnotationRange WHERE " +
                $" AnnotationRange.DocId in ({string.Join(",", startingHeads)}) " +
                $"AND AnnotationRange.DocId in (SELECT DocId FROM " +
                $"AnnotationRange WHERE DocId =AnnotationRange.DocId " +
                $"AND DocId in ({string.Join(",", endingHeads)}))").Select(X => X.AnnoId).Distinct();

        }
    }
}
