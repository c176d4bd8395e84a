/*
 * Keeps annotation metadata in one SQLite connection, opened through SqliteHelper with a path and
 * key. Construction creates the meta tables, plus four per-type count tables whose triggers drop
 * any row whose count reaches zero. SetMetaNote tokenizes a note and maps each token to a content
 * term id, or to a newly issued user term id. It stores those ids by token position in a MetaNote
 * and adds the occurrences to NoteTypeToTerm; DeleteMetaNote subtracts them, and UpdateMetaNote
 * runs delete then set. The lazily built term dictionary and the last issued user term id are
 * state shared across calls. The remaining methods build SQL from sets of annotation type ids to
 * return documents, terms, ranges and note anchors, and they queue sync actions keyed by
 * PsudoGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using RALROZA.Indexer.Interfaces;
using RALROZA.Indexer.Implementation;

using RALROZA.Common;
using RALROZA.Utility.Interfaces;

using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.UserContent;

using RALROZA.Model.Attributes;
using RALROZA.Model.sqlitenet.Content;
using RALROZA.Model.sqlitenet.UserContent;

using System.Text;
using RALROZA.Model.sqlitenet;

namespace RALROZA.Model.sqlitenet.MetaUserContent
{


    /// <summary>
    /// Meta contains all content relational information about highlights and notes. Tables Term, and its sub tables, contains all information about a generalized vocabulary that is utilized both
    /// server and client side. Contents are built in the caches and passed through. Essentually one is generating a client/server Object Relational Model via Serialization.
    /// If two different meta contents claim to share a vocabulary, they will share identical terms. eg. term Id's are unique to vocabularies.
    /// </summary>
    public class MetaUserContent : IMetaUserContent, IDisposable
    {
        #region const
        /// <summary>
        /// The placeholder is filled with the LIKE escape character; callers pass a backslash. The
        /// join keeps only annotation types that have at least one MetaNote row (or Annotation row
        /// in the next query), and the Id and Value pairs are read back as Term objects.
        /// </summary>
        const string SQLITE_QUERY_NOTE = "SELECT DISTINCT AnnotationType.Id,Value FROM AnnotationType INNER JOIN MetaNote ON AnnotationType.Id = MetaNote.AnnotationTypeId WHERE Value LIKE ? ESCAPE '{0}'";
        const string SQLITE_QUERY_HIGHLIGHTS = "SELECT DISTINCT AnnotationType.Id,Value FROM AnnotationType INNER JOIN Annotation ON AnnotationType.Id = Annotation.AnnotationTypeId WHERE Value LIKE ? ESCAPE '{0}'";
        const string SqliteQueryUserTerms = "SELECT * FROM UserTerm WHERE Value LIKE ? ESCAPE '{0}'";
        /// <summary>
        /// Returns the single UserTerm row with the highest Id, or none when the table is empty.
        /// </summary>
        const string LastUserTerm = "Select * from UserTerm where Id = (Select Max(Id) FROM UserTerm)";
        /// <summary>
        /// These templates end with a trailing space so SupplementaryIDClause can be appended once
        /// per extra type id. For example, ids {3,7} give "... WHERE AnnoTypeIdRef = '3' OR
        /// AnnoTypeIdRef = '7' ".
        /// </summary>
        public const string GetDocsforHighlightTypeID = "SELECT DISTINCT DocIdRef FROM HighlightTypeToDoc WHERE AnnoTypeIdRef = '{0}' ";
        public const string GetTermsforNoteTypeID = "SELECT DISTINCT TermIdRef FROM NoteTypeToTerm WHERE AnnoTypeIdRef = '{0}' ";
        public const string GetTermsforHighlightTypeID = "SELECT DISTINCT TermIdRef FROM HighlightTypeToTerm WHERE AnnoTypeIdRef = '{0}' ";
        public const string GetTermsforAnnoTypeID = "SELECT DISTINCT TermIdRef FROM NoteTypeToTerm,HighlightTypeToTerm WHERE AnnoTypeIdRef = '{0}' ";
        public const string SupplementaryIDClause = "OR AnnoTypeIdRef = '{0}' ";
        /// <summary>
        /// The composite primary key allows one count row per (type, term) pair, which lets the
        /// update templates below use INSERT OR REPLACE as an upsert.
        /// </summary>
        private const string NoteTypeToTerm = "CREATE TABLE IF NOT EXISTS NoteTypeToTerm (AnnoTypeIdRef REFERENCES AnnotationType (Id) ON DELETE CASCADE,TermIdRef REFERENCES Term (Id) ON DELETE CASCADE,Count INT ,PRIMARY KEY(AnnoTypeIdRef,TermIdRef));";
        /// <summary>
        /// INSERT OR REPLACE fires insert triggers, so every count update also clears any row that
        /// has fallen to zero. Absent pairs and zero counts therefore look the same to readers.
        /// </summary>
        private const string NoteTypeToTermZeroCase = "CREATE TRIGGER IF NOT EXISTS NoteTypeToTermZero AFTER INSERT ON NoteTypeToTerm BEGIN DELETE FROM NoteTypeToTerm WHERE ( Count = '0' ); END";
        private const string NoteTypeToDoc = "CREATE TABLE IF NOT EXISTS NoteTypeToDoc (AnnoTypeIdRef REFERENCES AnnotationType (Id) ON DELETE CASCADE,DocIdRef REFERENCES Term (Id) ON DELETE CASCADE,Count INT ,PRIMARY KEY(AnnoTypeIdRef,DocIdRef));";
        private const string NoteTypeToDocZeroCase = "CREATE TRIGGER IF NOT EXISTS NoteTypeToDocZero AFTER INSERT ON NoteTypeToDoc BEGIN DELETE FROM NoteTypeToDoc WHERE ( Count = '0' ); END";

        /// <summary>
        /// The highlight tables have the same shape and zero-count trigger as the note tables
        /// above.
        /// </summary>
        private const string HighlightTypeToTerm = "CREATE TABLE IF NOT EXISTS HighlightTypeToTerm (AnnoTypeIdRef REFERENCES AnnotationType (Id) ON DELETE CASCADE,TermIdRef REFERENCES Term (Id) ON DELETE CASCADE,Count INT ,PRIMARY KEY(AnnoTypeIdRef,TermIdRef));";
        private const string HighlightTypeToTermZeroCase = "CREATE TRIGGER IF NOT EXISTS HighlightTypeToTermZero AFTER INSERT ON HighlightTypeToTerm BEGIN DELETE FROM HighlightTypeToTerm WHERE ( Count = '0' ); END";
        private const string HighlightTypeToDoc = "CREATE TABLE IF NOT EXISTS HighlightTypeToDoc (AnnoTypeIdRef REFERENCES AnnotationType (Id) ON DELETE CASCADE,DocIdRef REFERENCES Term (Id) ON DELETE CASCADE,Count INT ,PRIMARY KEY(AnnoTypeIdRef,DocIdRef));";
        private const string HighlightTypeToDocZeroCase = "CREATE TRIGGER IF NOT EXISTS HighlightTypeToDocZero AFTER INSERT ON HighlightTypeToDoc BEGIN DELETE FROM HighlightTypeToDoc WHERE ( Count = '0' ); END";

        /// <summary>
        /// Joins ranges to annotations, so it returns one row for each range that lies on the given
        /// document.
        /// </summary>
        private const string GetAnnotationsWithNotesForDoc = "SELECT Annotation.Id, Annotation.Note FROM Annotation JOIN AnnotationRange ON AnnotationRange.annoId = Annotation.Id WHERE AnnotationRange.DocId = '{0}'";

        /// <summary>
        /// Adds delta {2}, which may be negative, to the stored count, or to 0 when the pair has no
        /// row, and writes the sum back. Example: stored 2 and delta -2 give 0, and the zero
        /// trigger then deletes the row. No row and delta 3 inserts a row with count 3.
        /// </summary>
        public const string HighlightTypeToTermUpdate = @"INSERT OR REPLACE INTO HighlightTypeToTerm (AnnoTypeIdRef,TermIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from HighlightTypeToTerm where (AnnoTypeIdRef = '{0}' AND TermIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );";
        public const string NoteTypeToTermUpdate = @"INSERT OR REPLACE INTO NoteTypeToTerm (AnnoTypeIdRef,TermIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from NoteTypeToTerm where (AnnoTypeIdRef = '{0}' AND TermIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );";
        public const string HighlightTypeToDocUpdate = @"INSERT OR REPLACE INTO HighlightTypeToDoc (AnnoTypeIdRef,DocIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from HighlightTypeToDoc where (AnnoTypeIdRef = '{0}' AND DocIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );";
        public const string NoteTypeToDocUpdate = @"INSERT OR REPLACE INTO NoteTypeToDoc (AnnoTypeIdRef,DocIdRef,Count) 
                                VALUES ( '{0}', '{1}', (COALESCE(
                                                            (SELECT Count from NoteTypeToDoc where (AnnoTypeIdRef = '{0}' AND DocIdRef = '{1}')
                                                     	),'0')	+ '{2}')
                                    );";
        #endregion const

        /// <summary>
        /// The one connection used by every method; Dispose sets it to null.
        /// </summary>
        SQLite.SQLiteConnection db;

        /// <summary>
        /// Connection string for metaUserContent is the same as PlatformCoreContent, as data is stored in the same database.
        /// </summary>
        /// <returns></returns>
        public IConnection GetConnection()
        {
            // The `as` cast yields null where the connection does not implement IConnection.
            return db as IConnection;
        }

        //logging can be disabled (pass in nulls to the constructor below) for.net core
        RALROZA.Common.ILogManager logger;

        /// <summary>
        /// Supplies document terms to fullList and the MatchTerms lookups. It is assigned after
        /// Load runs, so Load must not touch it.
        /// </summary>
        IContent _content;
        /// <summary>
        /// An empty parameter array, created in Load, passed to Execute for statements that have no
        /// placeholders.
        /// </summary>
        object[] dummyObjects;

        /// <summary>
        /// The table name and the guid text are placed inside quotes. The guid is matched against
        /// the PsudoGuid column.
        /// </summary>
        const string GetObjectByGUID = "SELECT * FROM '{0}' WHERE PsudoGuid = '{1}'";
        /// <summary>
        /// Backing field for fullList; it stays null until the first lookup.
        /// </summary>
        Dictionary<string, int> _fullList;
        /// <summary>
        /// The highest user term id issued so far; each new UserTerm takes the next integer.
        /// </summary>
        int lastUnsyncedUserTerm;

        #region constructor

        /// <summary>
        /// Opens the keyed connection through SqliteHelper, then runs the main constructor.
        /// </summary>
        public MetaUserContent(string filePath, string key, IContent content, ILogManager logger) : this(SqliteHelper.CreateConnection(filePath, key), content, logger)
        { }

        /// <summary>
        /// Load runs here, so every table and trigger exists before any other method is called.
        /// </summary>
        public MetaUserContent(SQLite.SQLiteConnection db, IContent content, ILogManager logger)
        {
            this.db = db;
            //the rest of this class assumes that the SQLITECONNECTION is an actual SQLiteConnection (not a fake or something)
            if (this.db == null) throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");

            this.logger = logger;
            this.Load();

            this._content = content;

        }
        /// <summary>
        /// The local db shadows the field. An instance built this way holds no connection, so Close
        /// and Dispose do nothing. Only the MetaAnnotation table is created, and the connection is
        /// closed again in the finally block.
        /// </summary>
        public MetaUserContent(string MIGRATETEST, string MIGRATEKEY)
        {
            // Create Database
            SQLite.SQLiteConnection db = null;
            try
            {
                db = SqliteHelper.CreateConnection(MIGRATETEST, MIGRATEKEY);
                db.CreateTable<MetaAnnotation>();
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing; the connection is only closed when Dispose
        /// is called explicitly.
        /// </summary>
        ~MetaUserContent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Rolls back any open transaction before closing. The field is not cleared, so a later
        /// Dispose still reaches the connection.
        /// </summary>
        public void Close()
        {
            if (db != null)
            {
                if (db.IsInTransaction)
                    db.Rollback();
                db.Close();
            }
        }

        #endregion constructor

        #region public method
        /// <summary>
        /// Builds one ContentNote per pair, in input order: the key becomes Id and the value
        /// becomes IsHit.
        /// </summary>
        public IEnumerable<IContentNote> CreateContentNotes(IEnumerable<KeyValuePair<int, bool>> result)
        {
            List<IContentNote> retVal = new List<IContentNote>();
            foreach (KeyValuePair<int, bool> kvp in result)
            {
                retVal.Add(new ContentNote() { Id = kvp.Key, IsHit = kvp.Value });
            }
            return retVal;
        }

        /// <summary>
        /// Pairs favourites and height rows by position: row i supplies YDocHeight from [0] and
        /// YOffset from [1]. heightOffsetHead needs at least as many rows as there are favourites,
        /// each row holding two values, or indexing throws.
        /// </summary>
        public IEnumerable<IContentFavourite> CreateContentFavourites(IEnumerable<IFavourite> faves, IEnumerable<int[]> heightOffsetHead)
        {
            List<IContentFavourite> retVal = new List<IContentFavourite>();
            List<IFavourite> faveList = faves.ToList();
            List<int[]> heightList = heightOffsetHead.ToList();
            for (int i = 0; i < faveList.Count(); ++i)
            {
                retVal.Add(new ContentFavourite() { Id = faveList[i].Id, YDocHeight = heightList[i][0], YOffset = heightList[i][1] });
            }
            return retVal;
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// UserTerm is created first because the last user term id is read from it before the other
        /// tables are built. The raw DDL then runs in one transaction, and any failure rolls back
        /// and is rethrown wrapped.
        /// </summary>
        private void Load()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {   
                dummyObjects = new object[0];
                db.CreateTable<UserTerm>();

                ITerm lastTerm = db.Query<UserTerm>(LastUserTerm, new object[1]).FirstOrDefault();
                // With no user terms yet, the counter starts one below UnsyncedContentTermFloorId,
                // so the first new term gets exactly the floor id.
                lastUnsyncedUserTerm = lastTerm == null ? Term.UnsyncedContentTermFloorId - 1 : lastTerm.Id;

                db.CreateTable<MetaAnnotation>();
                db.CreateTable<MetaNote>();
                db.CreateTable<TermToAnnotation>();
                db.CreateTable<MetaActions>();

                // The eight CREATE statements commit together, so each count table is created
                // along with its trigger.
                db.BeginTransaction();

                db.Execute(HighlightTypeToTerm, dummyObjects);
                db.Execute(HighlightTypeToTermZeroCase, dummyObjects);
                db.Execute(HighlightTypeToDoc, dummyObjects);
                db.Execute(HighlightTypeToDocZeroCase, dummyObjects);
                db.Execute(NoteTypeToTerm, dummyObjects);
                db.Execute(NoteTypeToTermZeroCase, dummyObjects);
                db.Execute(NoteTypeToDoc, dummyObjects);
                db.Execute(NoteTypeToDocZeroCase, dummyObjects);

                db.Commit();
            }
            catch (Exception e)
            {
                db.Rollback();
                throw new Exception("RALROZA.Model.sqlitenet.MetaUserContent.MetaUserContent.Load failed", e);
            }
            sw.Stop();
            // The elapsed milliseconds are logged only when a logger was supplied.
            if (logger != null) logger.Debug("Time to load MetaUserContent: " + sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Reads the MetaAnnotation for the annotation and filters the Term table to the ids in its
        /// Content. The sqlite-net query runs when the result is enumerated, not here.
        /// </summary>
        public IEnumerable<ITerm> GetTermsForAnnotation(IAnnotation annotation)
        {
            #region MetaAnnotation lookup

            IMetaAnnotation metaAnnotation = GetMetaAnno(annotation.Id);
            if (metaAnnotation == null) return new ITerm[0];
            return db.Table<Term>().Where(term => (metaAnnotation.Content.Contains(term.Id))).Select(term => term as ITerm);

            #endregion
        }

        /// <summary>
        /// Dispatches on the concrete model type and returns the stored row whose PsudoGuid equals
        /// the object's Guid. Other types return null, and any exception is written to the console
        /// and also returns null.
        /// </summary>
        public IModel GetUCObjectByGuid(IModel Object)
        {
            try
            {
                if (Object is Annotation)
                {
                    Annotation anno = (Annotation)Object;

                    // For annotations, the type guid is resolved to the local AnnotationType id
                    // and written onto the object passed in, before the row lookup.
                    if (anno.AnnotationTypeGuid != System.Guid.Empty)
                    {
                        IAnnotationType type = GetAnnotationTypeByGuid(anno.AnnotationTypeGuid);
                        if (type != null)
                        {
                            anno.AnnotationTypeId = type.Id;
                        }
                    }

                    return db.Query<Annotation>(string.Format(GetObjectByGUID, "Annotation", anno.Guid.ToString())).FirstOrDefault().Process();
                }
                else if (Object is Favourite)
                {
                    Favourite anno = (Favourite)Object;

                    return db.Query<Favourite>(string.Format(GetObjectByGUID, "Favourite", anno.Guid.ToString())).FirstOrDefault().Process();
                }
                else if (Object is AnnotationType)
                {
                    AnnotationType anno = (AnnotationType)Object;

                    return db.Query<AnnotationType>(string.Format(GetObjectByGUID, "AnnotationType", anno.Guid.ToString())).FirstOrDefault().Process();
                }
                else if (Object is GenericHistoryItem)
                {
                    GenericHistoryItem anno = (GenericHistoryItem)Object;

                    return db.Query<GenericHistoryItem>(string.Format(GetObjectByGUID, "GenericHistoryItem", anno.Guid.ToString())).FirstOrDefault().Process();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
            return null;
        }

        /// <summary>
        /// Uses the inverted TermToAnnotation row for the term to select every annotation whose Id
        /// is in its list.
        /// </summary>
        public IEnumerable<IAnnotation> GetAnnotationsForTerm(ITerm term)
        {
            #region Inverted lookup

            ITermToAnnotation termToAnno = GetTermToAnno(term.Id);
            if (termToAnno == null) return new IAnnotation[0];
            return ((System.Collections.IEnumerable)db.Table<Annotation>().Where(annotation => (termToAnno.AnnotationIds.Contains(annotation.Id))).Process()).Cast<IAnnotation>();
            #endregion
        }
        #region Meta Desearilisers
        public IMetaAnnotation GetMetaAnnotation(int annotationId)
        {
            return GetMetaAnno(annotationId);
        }

        /// <summary>
        /// When no MetaAnnotation exists, a new row is encoded and inserted, and no inverted rows
        /// are touched. Otherwise the term list is replaced, and the annotation is removed from the
        /// TermToAnnotation row of each term that was dropped.
        /// </summary>
        public void SetMetaAnnotation(int annotationId, int[] termIds)
        {
            MetaAnnotation retVal = GetMetaAnno(annotationId);
            if (retVal == null)
            {
                retVal = new MetaAnnotation(annotationId, termIds);
                retVal.Encode();
                db.Insert(retVal);
                return;
            }

            // Except is deferred, but it holds the old array, so replacing Content on the next
            // line does not change its result. Example: old {1,2,3} and new {2,4} orphan 1 and 3.
            // Term 4 gains no inverted entry here.
            IEnumerable<int> termsToOrphan = retVal.Content.Except(termIds);
            retVal.Content = termIds;
            retVal.Encode();
            db.Update(retVal);

            foreach (int termId in termsToOrphan)
            {
                TermToAnnotation orphan = GetTermToAnno(termId);
                if(orphan != null && orphan.AnnotationIds.Contains(annotationId))
                {
                    orphan.AnnotationIds.Remove(annotationId);
                    orphan.Encode();
                    db.Update(orphan);
                }
            }
        }

        /// <summary>
        /// Finds the note by annotation id. Decode runs only on a found row, so callers get null
        /// for an annotation without a note.
        /// </summary>
        public IMetaNote GetMetaNote(int annotationId)
        {
            MetaNote retVal = db.Find<MetaNote>(annotationId);
            if (retVal != null) retVal.Decode();
            return retVal as IMetaNote;
        }

        /// <summary>
        /// Every meta row is decoded after Find and encoded before a write, which keeps Content and
        /// its stored form in step.
        /// </summary>
        private MetaAnnotation GetMetaAnno(int annotationId)
        {
            MetaAnnotation retVal = db.Find<MetaAnnotation>(annotationId);
            if (retVal != null) retVal.Decode();
            return retVal;
        }

        #endregion

        #region MetaAction

        public IMetaActions GetMetaAction(int id)
        {
            return db.Find<MetaActions>(id) as IMetaActions;
        }
        public IEnumerable<IMetaActions> GetMetaActionsList()
        {
            // Returns every queued action, with no ordering.
            return ((IEnumerable<MetaActions>)db.Query<MetaActions>(@"SELECT * FROM METAACTIONS")) as IEnumerable<IMetaActions>;
        }
        #endregion

        /// <summary>
        /// Helper method to query annotation type object from metaUC store
        /// </summary>
        public IAnnotationType GetAnnotationTypeByGuid(Guid ident)
        {
            // Looks the type up by PsudoGuid and returns the first processed match, or null.
            return db.Query<AnnotationType>(string.Format(GetObjectByGUID, "AnnotationType", ident.ToString())).Process().FirstOrDefault();
        }


        #region MetaAction
        /// <summary>
        /// Builds an action stamped with the current UTC time without storing it; SetMetaAction
        /// stores it.
        /// </summary>
        public IMetaActions BuildMetaAction(int actionID, TableRef actionType, ModificationType modification, System.Guid UCGuid, byte[] serializedUC)
        {
            return new MetaActions()
            {
                lastUpdateUTC = DateTime.UtcNow,
                ActionId = actionID,
                ActionType = actionType,
                Modification = modification,
                UCGuid = UCGuid,
                SerializedUC = serializedUC
            } as IMetaActions;
        }

        public void SetMetaAction(int actionID, TableRef actionType, ModificationType modification, System.Guid UCGuid, byte[] serializedUC)
        {
            SetMetaAction(BuildMetaAction(actionID, actionType, modification, UCGuid, serializedUC) as MetaActions);
        }

        /// <summary>
        /// An existing action with the same PsudoGuid is deleted before the insert, so this path
        /// leaves at most one queued action per PsudoGuid.
        /// </summary>
        public void SetMetaAction(IMetaActions action)
        {
            MetaActions metaAction = action as MetaActions;

            if(((IEnumerable<MetaActions>)db.Query<MetaActions>(@"SELECT * FROM METAACTIONS Where PsudoGuid = ?", metaAction.PsudoGuid.ToString())).Any())
            {
                db.Execute(@"DELETE FROM METAACTIONS WHERE PsudoGuid = ?", metaAction.PsudoGuid.ToString());
            }

            db.Insert(metaAction);
        }

        public void ClearMetaActions()
        {
            // Empties the action queue.
            db.Execute(@"DELETE FROM METAACTIONS WHERE 1=1;");
        }

        /// <summary>
        /// Builds a new but empty meta action. Mostly used for internal functinonality (you shouldn't need to be using this)
        /// </summary>
        public IMetaActions BuildMetaAction(IMetaActions oldAction, byte[] UCObject, Guid newGuid, ModificationType newModificationType)
        {
            // Keeps ActionId and ActionType from the old action. It takes the guid, payload and
            // modification from the arguments and stamps a fresh UTC time.
            return new MetaActions()
            {
                lastUpdateUTC = DateTime.UtcNow,
                ActionId = oldAction.ActionId,
                ActionType = oldAction.ActionType,
                Modification = newModificationType,
                UCGuid = newGuid,
                SerializedUC = UCObject
            } as IMetaActions;
        }

        #endregion

        /// <summary>
        /// Fetches the inverted list for a term by key and decodes it when found.
        /// </summary>
        private TermToAnnotation GetTermToAnno(int termId)
        {
            TermToAnnotation retVal = db.Find<TermToAnnotation>(termId);
            if (retVal != null) retVal.Decode();
            return retVal;
        }

        /// <summary>
        /// Content terms are grouped case-insensitively, and the first Id in each group wins. User
        /// terms are added only for text not already present, so content ids take precedence.
        /// Example: content "Grace" and "grace" map to the first one's Id, and a user term "GRACE"
        /// is skipped. The dictionary is built once; SetMetaNote adds new user terms to it
        /// directly.
        /// </summary>
        private Dictionary<string, int> fullList
        {
            get
            {
                //This is a cache of all of the terms that are in the current document
                //the content list is loaded then cross referenced with all of the terms in the UserTerm table.

                if (_fullList == null)
                {
                    _fullList = _content.Terms.GroupBy(p => p.Value, StringComparer.OrdinalIgnoreCase).
                       ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);

                    db.Table<UserTerm>().ToList().ForEach(X =>
                    {
                        if (!_fullList.ContainsKey(X.Value))
                        {
                            _fullList.Add(X.Value, X.Id);
                        }
                    });
                }

                return _fullList;
            }
        }
        #region Annotations and MetaNotes

        /// <summary>
        /// This function builds a highlight relationship between the parent anno and the terms involved
        /// </summary>
        public void SetMetaNote(IAnnotation annotation, IEnumerable<IAnnotationRange> ranges)
        {
            #region IAnnotation should be an instance of a concrete annotation

            // The `is` test is also false for null, so a null annotation is rejected here.
            if (!(annotation is Annotation)) throw new ArgumentException("IAnnotation not generated by model, or null reference");

            #endregion

            // This local shadows the field but holds the same kind of empty parameter array.
            object[] dummyObjects = new object[0];

            #region Generate Non-Document associative terms from annotation content

            // The indexer's ContentMeta is used below as a map from each distinct token to the
            // positions where it occurs. Terms.Count sizes the Content array.
            UserContentIndexer indexer = new UserContentIndexer(new UserContentTokenizer());
            indexer.Index(annotation.Note);

            #endregion Generate Non-Document assocaitive terms from annotation content

            MetaNote MetNote = new MetaNote();
            MetNote.Content = new int[indexer.Terms.Count];
            MetNote.AnnotationId = annotation.Id;
            // DocumentId is the lowest DocId among the ranges. An empty ranges sequence makes Min
            // throw.
            MetNote.DocumentId = ranges.Select(x => x.DocId).Min(); ;

            // The anchor is the start term index of the first range on that lowest document.
            // Example: ranges on documents 9 and 4 give DocumentId 4, anchored at the first range
            // on document 4.
            MetNote.AnchorTerm = ranges.First(x => x.DocId == MetNote.DocumentId).Start.TermIndex;

            MetNote.AnnotationTypeId = annotation.AnnotationTypeId;

            #region Map local content IDs which aren't saved appropriately to there full content IDs.
            //terms in the UserTerms table aren't synchronised. The IDs all start off negative and begin their slide towards 0 when a user has a connection.

            foreach (string key in indexer.ContentMeta.Keys)
            {
                int termId;
                // Unknown text becomes a new UserTerm with the next id. The term is also added to
                // fullList, so later notes reuse that id instead of inserting again.
                if (!fullList.TryGetValue(key, out termId))
                {
                    UserTerm userTerm = new UserTerm()
                    {
                        Value = key,
                        Id = ++lastUnsyncedUserTerm
                    };
                    db.Insert(userTerm);
                    termId = userTerm.Id;
                    fullList.Add(key, termId);
                }


                // The term id is written at each position of the token, so Content keeps the
                // note's token order.
                foreach (int ind in indexer.ContentMeta[key])
                {
                    MetNote.Content[ind] = termId;
                }

                // The count for this type and term rises by the number of occurrences. Example: a
                // token at positions 2 and 7 adds 2.
                db.Execute(string.Format(MetaUserContent.NoteTypeToTermUpdate, annotation.AnnotationTypeId, termId, indexer.ContentMeta[key].Count), dummyObjects);// + to be efficient of amount of objects being made
            }
            #endregion \tMap local content IDs which aren't saved appropriately to there full content IDs.

            #region Generate MetaNote and Encode
            // The note is inserted rather than replaced. UpdateMetaNote therefore deletes the old
            // row first.
            MetNote.Encode();

            db.Insert(MetNote);
            #endregion MetaNote
        }

        /// <summary>
        /// fielding1 supplies the annotation type ids for the IN list, and rows come back ordered
        /// by AnchorTerm. A note is kept when its term ids share any id with fielding2 and its
        /// DocumentId is in tocFilter. The final Where is deferred but keeps that order.
        /// </summary>
        public IEnumerable<IMetaNote> GetAllNoteDocOccurences(IEnumerable<int> fielding1, IEnumerable<int> fielding2, HashSet<int> tocFilter)
        {
            List<MetaNote> results = new List<MetaNote>();
            foreach (MetaNote note in db.Query<MetaNote>("Select * FROM MetaNote WHERE AnnotationTypeId in (" + String.Join(",", fielding1) + ") ORDER BY AnchorTerm"))
            {
                note.Decode();
                if (note.Content.Intersect(fielding2).Any())
                {
                    results.Add(note);
                }
            }

            return results.Where(meta => tocFilter.Any(filter => filter == meta.DocumentId));
        }

        /// <summary>
        /// Each occurrence in the stored Content counts -1 for its term. Example: {5,5,8} subtracts
        /// 2 from term 5 and 1 from term 8, and the zero trigger removes any pair that reaches 0.
        /// The type used is oldAnno's, so it must match the type the note was stored under.
        /// </summary>
        public void DeleteMetaNote(IMetaNote oldMeta, IAnnotation oldAnno)
        {
            Dictionary<int, int> termCounts = new Dictionary<int, int>();

            // A missing note leaves all counts and rows unchanged.
            if (oldMeta == null)
                return;

            foreach (int id in oldMeta.Content)
            {
                if (!termCounts.ContainsKey(id))
                    termCounts[id] = 0;
                --termCounts[id];
            }
            foreach (int id in termCounts.Keys)
            {
                db.Execute(string.Format(MetaUserContent.NoteTypeToTermUpdate, oldAnno.AnnotationTypeId, id, termCounts[id]), dummyObjects);
            }

            db.Delete(oldMeta);
        }

        public void DeleteMetaAction(IMetaActions action)
        {
            db.Delete(action);
        }

        /// <summary>
        /// Deleting first subtracts the old counts and frees the note's row before SetMetaNote
        /// inserts the new one.
        /// </summary>
        public void UpdateMetaNote(IMetaNote oldMeta, IAnnotation oldAnnotation, IAnnotation newAnnotation, IEnumerable<IAnnotationRange> ranges)
        {
            DeleteMetaNote(oldMeta, oldAnnotation);
            SetMetaNote(newAnnotation, ranges);
        }
        /// <summary>
        /// Exposes the highest issued user term id.
        /// </summary>
        public int LastUnsyncedUserTerm { get { return lastUnsyncedUserTerm; } }
        #endregion

        #region Advanced Queries 
        /// <summary>
        /// Either set being empty returns no rows. Otherwise the type tests are wrapped in
        /// parentheses, because AND binds tighter than OR. Example: types {2,5} and docs {10,11}
        /// give "(AnnotationTypeId = '2' OR AnnotationTypeId = '5' ) AND DocumentId IN (10,11)".
        /// The extra DocIds argument to AppendFormat is ignored by the format string.
        /// </summary>
        public IEnumerable<INoteToDoc> ResolveDocNoteRelationships(HashSet<int> annotationTypeIds, HashSet<int> DocIds)
        {
            StringBuilder sb = new StringBuilder();
            if(!annotationTypeIds.Any() || !DocIds.Any())
                return new INoteToDoc[0];

            sb.AppendFormat("Select AnnotationId,DocumentId,AnchorTerm FROM MetaNote WHERE (AnnotationTypeId = '{0}' ", annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat("OR AnnotationTypeId = '{0}' ", id, DocIds);
            }
            sb.AppendFormat(") AND DocumentId IN ({0}) ", string.Join(",", DocIds));

            return db.Query<NoteToDoc>(sb.ToString()).OfType<INoteToDoc>();

        }
        /// <summary>
        /// Returns the ranges of annotations of the given types, ordered by DocId. The set must not
        /// be empty, because First throws on it.
        /// </summary>
        public IEnumerable<IAnnotationRange> ResolveHighlightRelationships(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT * FROM AnnotationRange where AnnoId IN (SELECT Id FROM Annotation WHERE AnnotationTypeId = '{0}' ", annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat(" OR AnnotationTypeId = '{0}' ", id);
            }
            sb.Append(" ) ORDER BY DocId");

            return db.Query<AnnotationRange>(sb.ToString()).OfType<IAnnotationRange>();
        }
        /// <summary>
        /// Both sets become comma-joined IN lists, so each range must belong to an annotation of a
        /// listed type and lie on a listed document.
        /// </summary>
        public IEnumerable<IAnnotationRange> ResolveHighlightRelationships(HashSet<int> annotationTypeIds, HashSet<int> DocIds)
        {
            return db.Query<AnnotationRange>(string.Format("SELECT * FROM AnnotationRange WHERE Id IN (SELECT AnnotationRange.Id FROM AnnotationRange, Annotation WHERE Annotation.Id = AnnotationRange.AnnoId AND Annotation.AnnotationTypeId IN ({0}) AND AnnotationRange.DocId in ({1}))", string.Join(",", annotationTypeIds), string.Join(",", DocIds))).OfType<IAnnotationRange>();
        }
        /// <summary>
        /// Reads MetaNote anchors for the given types with no document filter. The set must not be
        /// empty, because First throws on it.
        /// </summary>
        public IEnumerable<INoteToDoc> ResolveDocHighLightRelationships(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Select AnnotationId,DocumentId,AnchorTerm FROM MetaNote WHERE AnnotationTypeId = '{0}' ", annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat("OR AnnotationTypeId = '{0}' ", id);
            }
            return db.Query<NoteToDoc>(sb.ToString()).OfType<INoteToDoc>();
        }

        /// <summary>
        /// Note terms are resolved the same way as annotation terms: content matches plus user
        /// terms.
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveNoteTermTermList(IList<IQueryToken> term)
        {
            return ResolveAnnotationTermTermList(term);
        }

        /// <summary>
        /// Only content terms are matched; the UserTerm table is not searched.
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveHighlightTermTermList(IList<IQueryToken> term)
        {
            return _content.MatchTerms(term);
        }

        /// <summary>
        /// SqliteTerminize turns the tokens into the LIKE argument, and the backslash is the escape
        /// character. Union drops duplicate entries that the two sources share.
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveAnnotationTermTermList(IList<IQueryToken> term)
        {
            return _content.MatchTerms(term).Union(db.Query<UserTerm>(string.Format(SqliteQueryUserTerms, "\\"), SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>());
        }

        /// <summary>
        /// Returns the annotation types that have notes and whose Value matches the pattern, not
        /// vocabulary terms.
        /// </summary>
        public IEnumerable<IIntValuePair> ResolveNoteTermList(IList<IQueryToken> term)
        {
            string Query = string.Format(SQLITE_QUERY_NOTE, "\\");
            return db.Query<Term>(Query, SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>();
        }

        public IEnumerable<IIntValuePair> ResolveHighlightTermList(IList<IQueryToken> term)
        {
            return db.Query<Term>(string.Format(SQLITE_QUERY_HIGHLIGHTS, "\\"), SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>();
        }

        /// <summary>
        /// Lists each document that holds the lowest range of a note of the given types. The set
        /// must not be empty, because First throws on it.
        /// </summary>
        public HashSet<int> GetDocsForNote(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT DISTINCT DocumentId FROM MetaNote WHERE AnnotationTypeId = '{0}' ", annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat("OR AnnotationTypeId = '{0}' ", id);
            }

            return new HashSet<int>(db.Query<classDocumentId>(sb.ToString()).Select(X => X.DocumentId));
        }

        /// <summary>
        /// Reads the HighlightTypeToDoc count table rather than the ranges. The set must not be
        /// empty, because First throws on it.
        /// </summary>
        public HashSet<int> GetDocsForHighLight(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(GetDocsforHighlightTypeID, annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat(SupplementaryIDClause,id);
            }
            return new HashSet<int>(db.Query<classDocIdRef>(sb.ToString()).Select(X => X.DocIdRef));
        }


        /// <summary>
        /// The zero trigger means only terms with a nonzero count for the given types come back. An
        /// empty set returns at once.
        /// </summary>
        public HashSet<int> GetTermsForNote(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();

            if(annotationTypeIds.Count == 0)
                return new HashSet<int>();

            sb.AppendFormat(GetTermsforNoteTypeID, annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat(SupplementaryIDClause,id);
            }
            return new HashSet<int>(db.Query<classTermIdRef>(sb.ToString()).Select(X => X.TermIdRef));
        }


        /// <summary>
        /// Same as the note version, but read from HighlightTypeToTerm.
        /// </summary>
        public HashSet<int> GetTermsForHighlight(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();

            if(annotationTypeIds.Count == 0)
                return new HashSet<int>();

            sb.AppendFormat(GetTermsforHighlightTypeID, annotationTypeIds.Take(1).First());
            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat(SupplementaryIDClause, id);
            }
            return new HashSet<int>(db.Query<classTermIdRef>(sb.ToString()).Select(X => X.TermIdRef));
        }

        /// <summary>
        /// Builds matching queries over the note and highlight count tables with the same type ids
        /// and merges their results into one set.
        /// </summary>
        public HashSet<int> GetTermsForAnnotation(HashSet<int> annotationTypeIds)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbH = new StringBuilder();

            if(annotationTypeIds.Count == 0)
                return new HashSet<int>();

            sb.AppendFormat(GetTermsforNoteTypeID, annotationTypeIds.Take(1).First());
            sbH.AppendFormat(GetTermsforHighlightTypeID, annotationTypeIds.Take(1).First());

            foreach (int id in annotationTypeIds.Skip(1))
            {
                sb.AppendFormat(SupplementaryIDClause, id);
                sbH.AppendFormat(SupplementaryIDClause, id);
            }

            HashSet<int> results = new HashSet<int>(db.Query<classTermIdRef>(sbH.ToString()).Select(X => X.TermIdRef));
            results.UnionWith(db.Query<classTermIdRef>(sb.ToString()).Select(X => X.TermIdRef));
            return results;
        }
        #endregion
        #region Views
        /// <summary>
        /// DocumentId is the lowest document of a note's ranges. A note whose ranges start on an
        /// earlier document is not listed for headId.
        /// </summary>
        public IEnumerable<int> NotesForDoc(int headId)
        {
            return db.Query<classAnnotationId>(string.Format("SELECT AnnotationId FROM MetaNote WHERE DocumentId = '{0}' ", headId)).Select(X=>X.AnnotationId);
        }
        #endregion
        #region Models

        /// <summary>
        /// Row shapes for single-column queries; sqlite-net fills each property from the column of
        /// the same name.
        /// </summary>
        class classDocumentId
        {
            public int DocumentId { get; set; }
        }

        class classDocId
        {
            public int DocId { get; set; }
        }

        class classTermIdRef
        {
            public int TermIdRef { get; set; }
        }

        class classDocIdRef
        {
            public int DocIdRef { get; set; }
        }

        class classAnnotationId
        {
            public int AnnotationId { get; set; }
        }

        #endregion

        /// <summary>
        /// Keeps annotations whose Note is not empty. Without DISTINCT, an annotation with several
        /// ranges on the document is returned once per range.
        /// </summary>
        public IEnumerable<int> AnnotationsWithNotesForDoc(int headId)
        {
            return db.Query<Annotation>(string.Format(GetAnnotationsWithNotesForDoc,headId)).Where(X=>X.Note!=string.Empty).Select(X=>X.Id);
        }

        /// <summary>
        /// Releases the connection and skips the finalizer, which would have nothing left to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rolls back any open transaction, disposes the connection and clears the field, so a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (db != null)
                {
                    if (db.IsInTransaction)
                        db.Rollback();
                    db.Dispose();
                    db = null;
                }
            }
        }

        #endregion private methods
    }
}
