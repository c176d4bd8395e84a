/*
 * Wraps one SQLite-net connection that both writes and reads a content database. Constructing an
 * instance creates any missing tables and copies the four title value tables into in-memory
 * collections. The Add methods then fill the tables, most of them inside a transaction that is
 * rolled back and rethrown on failure, and several of them assign new ids by reading the current
 * maximum Id. CreateIndexes is meant to run once, after TermToDoc has been filled, and SanityCheck
 * cross-checks the Spine document ids against the other tables. Dispose commits any open
 * transaction and closes the connection only when this instance opened it.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.sqlitenet.ComPipeline;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model.sqlitenet.Content
{
    public class ContentGen : IContentGen, IDisposable
    {
        #region SQLite Tables

        /// <summary>
        /// Every method goes through this connection; Dispose sets it to null only when this
        /// instance owns it.
        /// </summary>
        public SQLiteConnection db { get; set; } = default!;

        /// <summary>
        /// True only when one of the path constructors created the connection. A connection passed
        /// to the shared-connection constructor stays open after Dispose, so its other users keep
        /// working.
        /// </summary>
        bool connectionOwner;

        bool disposed;

        #endregion

        #region Construction

        public ContentGen() : this(new SQLiteConnection(":memory:"))
        {
            connectionOwner = true;
        }

        /// <summary>
        /// Opens its own connection with an empty key. The chained constructor runs Load before the
        /// owner flag is set here.
        /// </summary>
        public ContentGen(string databasePath)
            : this(SqliteHelper.CreateConnection(databasePath, ""))
        {
            connectionOwner = true;
        }

        /// <summary>
        /// Same as the path overload, but hands key to SqliteHelper.CreateConnection.
        /// </summary>
        public ContentGen(string databasePath, string key)
            :this(SqliteHelper.CreateConnection(databasePath, key))
        {
            connectionOwner = true;
        }

        #region Title tables

        /// <summary>
        /// Field initializers run before any constructor body, so these collections exist by the
        /// time Load fills them. Three of them compare values ignoring case; the doc id refs use
        /// the default comparer.
        /// </summary>
        IPanCollection _titleTerms = new PanCollection(StringComparer.OrdinalIgnoreCase);
        IPanCollection _titleFields = new PanCollection(StringComparer.OrdinalIgnoreCase);
        IPanCollection _titleDocIdRefs = new PanCollection();
        IPanCollection _titleResources = new PanCollection(StringComparer.OrdinalIgnoreCase);

        #endregion

        /// <summary>
        /// Does not take ownership, so Dispose leaves this connection open.
        /// </summary>
        public ContentGen(SQLiteConnection sharedConnnection)
        {
            db = sharedConnnection;
            Load();
        }

        #endregion
        #region IDisposable Implementation
        public bool Disposed
        {
            get { return disposed; }
        }
        ~ContentGen()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            // Managed cleanup happens only on an explicit Dispose. When called from the finalizer,
            // the connection is left alone.
            if (disposing)
            {
                // free managed resources
                if (db != null)
                {
                    // Pending work is committed rather than discarded before the connection is
                    // closed; Close does the opposite.
                    if (db.IsInTransaction)
                    {
                        db.Commit();
                    }
                    if (connectionOwner)
                    {
                        db.Close();
                        db.Dispose();
                        db = null!;
                    }
                }
                // The collections are released, so after Dispose the title properties return null.
                _titleTerms = null!;
                _titleFields = null!;
                _titleDocIdRefs = null!;
                _titleResources = null!;
                }
            disposed = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// CreateTable creates a table only if it is missing and adds new columns to an existing
        /// one, so opening an existing database keeps its rows.
        /// </summary>
        void Load()
        {
            try
            {
                db.CreateTable<Document>();

                db.CreateTable<Term>();

                db.CreateTable<Field>();

                db.CreateTable<Resource>();

                db.CreateTable<BookMeta>();

                db.CreateTable<TitleTerm>();
                db.CreateTable<TitleField>();
                db.CreateTable<TitleDocIdRef>();
                db.CreateTable<TitleResource>();

                db.CreateTable<Spine>();
                db.CreateTable<Header>();
                db.CreateTable<FieldRangeToDoc>();
                db.CreateTable<FieldToTerm>();
                db.CreateTable<TermToDoc>();
                db.CreateTable<TermToTitle>();
                db.CreateTable<AggTerm>();

                db.CreateTable<ResourceMeta>();

                db.CreateTable<LastPositionForDoc>();

                // Only non-empty tables are loaded; an empty table leaves its collection as it was
                // constructed.
                if (db.Table<TitleTerm>().Count() > 0)
                {
                    _titleTerms.Load(db.Table<TitleTerm>().Select(x => x.Value));
                }
                
                if (db.Table<TitleField>().Count() > 0)
                {
                    _titleFields.Load(db.Table<TitleField>().Select(x => x.Value));
                }
                
                if (db.Table<TitleDocIdRef>().Count() > 0)
                {
                    _titleDocIdRefs.Load(db.Table<TitleDocIdRef>().Select(x => x.Value));
                }

                if (db.Table<TitleResource>().Count() > 0)
                {
                    _titleResources.Load(db.Table<TitleResource>().Select(x => x.Value));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during table creation, surfaces as a single wrapped
                // exception with the cause as its InnerException.
                throw new Exception("RALROZA.Components.ContentGen.Load failed", ex);
            }
        }

        /// <summary>
        /// To be called when done with the instance.
        /// </summary>
        public void Close()
        {
            // Unlike Dispose, this rolls back an open transaction and closes the connection even
            // when it is shared. db is neither cleared nor disposed.
            if (db != null)
            {
                if (db.IsInTransaction)
                {
                    db.Rollback();
                }
                db.Close();
            }
        }

        /// <summary>
        /// Creates the indexes needed to facilitate runtime access.
        /// Only has to be called once, but must be called before
        /// loading the resulting contentdb for use at runtime.
        /// </summary>
        public void CreateIndexes()
        {
            try
            {
                // Each index gets its own transaction. CREATE INDEX has no IF NOT EXISTS, so a
                // second call fails on the first index; the catch then rolls back and rethrows.
                db.BeginTransaction();
                db.Execute("CREATE INDEX \"TermToDoc_HeadId\" ON TermToDoc(HeadId ASC)");
                db.Commit();

                db.BeginTransaction();
                db.Execute("CREATE INDEX \"TermToDoc_TermId\" ON TermToDoc(TermId ASC)");
                db.Commit();
            }
            catch (Exception)
            {
                if (db.IsInTransaction)
                {
                    db.Rollback();
                }
                throw;
            }
        }

        public IEnumerable<string> SanityCheck()
        {
            List<string> issues = new List<string>();

            // ids is the set of document ids listed in Spine. Every other table's document
            // reference is judged against this set, not against Document directly.
            HashSet<int> ids = new HashSet<int>(db.Table<Spine>().Select(x => x.Document));
            // Except returns distinct values, so each missing id is listed once. For example,
            // Spine {1,2,3} and Headers {1,3} report 2.
            var fixIds = ids.Except(db.Table<Header>().ToArray().Select(x => x.Id));
            if (fixIds.Count() > 0) 
            {
                issues.Add($"Non existant header IDs referenced in Spine: {string.Join(",", fixIds)}");
            }

            fixIds = ids.Except(db.Table<Document>().ToArray().Select(x => x.Id));
            if (fixIds.Count() > 0)
            {
                issues.Add($"Non existant Document IDs referenced in Spine: {string.Join(",", fixIds)}");
            }

            // This check runs in the other direction: it finds ids used by TermToDoc that no Spine
            // row names. TermToDoc HeadIds {1,1,4} with Spine {1,2} report 4.
            fixIds = db.Table<TermToDoc>().ToArray().Select(ttd => ttd.HeadId).Except(ids);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Document IDs referenced in TermToDoc: {string.Join(",", fixIds)}");
            }

            fixIds = db.Table<TermToTitle>().ToArray().Select(ttt => ttt.HeadId).Except(ids);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Document IDs referenced in TermToTitle: {string.Join(",", fixIds)}");
            }
            
            fixIds = db.Table<FieldRangeToDoc>().ToArray().Select(f => f.DocId).Except(ids);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Document IDs referenced in FieldRangeToDoc: {string.Join(",", fixIds)}");
            }

            // Each AggTerm row stores a set of head ids; these are merged into one set before the
            // comparison.
            HashSet<int>? aggTermHeadIds = new HashSet<int>();
            foreach(var headIds in db.Table<AggTerm>().ToArray().Select(at => at.HeadIds))
            {
                aggTermHeadIds.UnionWith(headIds);
            }

            fixIds = aggTermHeadIds.Except(ids);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Document IDs referenced in AggTerms: {string.Join(",", fixIds)}");
            }

            // Term references are checked against all Term ids, whether they were explicit or
            // generated.
            HashSet<int>? termIds = new HashSet<int>(db.Table<Term>().Select(t => t.Id));

            fixIds = db.Table<TermToDoc>().Select(ttd => ttd.TermId).Except(termIds);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Term IDs referenced in TermToDoc: {string.Join(",", fixIds)}");
            }

            fixIds = db.Table<TermToTitle>().Select(ttt => ttt.TermId).Except(termIds);
            if (fixIds.Count() > 0)
            {
                issues.Add($"Bad Term IDs referenced in TermToTitle: {string.Join(",", fixIds)}");
            }

            // An empty list means no broken reference was found; nothing is repaired.
            return issues;
        }

        public void AddTitleTerms(IDictionary<string, int> terms)
        {
            // Each dictionary key becomes the stored Value and its value becomes the Id. Only the
            // table is written; the in-memory TitleTerms collection is filled from the table only
            // in Load.
            db.InsertAll(terms.Select(i => new TitleTerm { Id = i.Value, Value = i.Key }));
        }

        public void AddTitleFields(IDictionary<string, int> fields)
        {
            db.InsertAll(fields.Select(i => new TitleField { Id = i.Value, Value = i.Key }));
        }

        public void AddTitleDocIdRefs(IDictionary<string, int> docIds)
        {
            db.InsertAll(docIds.Select(i => new TitleDocIdRef { Id = i.Value, Value = i.Key }));
        }

        public void AddTitleResources(IDictionary<string, int> resources)
        {
            db.InsertAll(resources.Select(i => new TitleResource { Id = i.Value, Value = i.Key }));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters replace the in-memory collection without touching the title tables.
        /// </summary>
        public IPanCollection TitleTerms
        {
            get { return _titleTerms; }
            set { _titleTerms = value; }
        }
        public IPanCollection TitleFields
        {
            get { return _titleFields; }
            set { _titleFields = value; }
        }
        public IPanCollection TitleDocIdRefs
        {
            get { return _titleDocIdRefs; }
            set { _titleDocIdRefs = value; }
        }
        public IPanCollection TitleResources
        {
            get { return _titleResources; }
            set { _titleResources = value; }
        }
        /// <summary>
        /// Each enumeration runs a new query against Term; nothing is cached.
        /// </summary>
        public IEnumerable<ICommonTerm> Terms
        {
            get { return db.Table<Term>().Cast<ICommonTerm>(); }
        }

        public IEnumerable<ICommonField> Fields
        {
            get { return db.Table<Field>().Cast<ICommonField>(); }
        }

        public IEnumerable<ICommonSpine> Spine
        {
            // Ordered by Spine Id, which AddSpine assigns in call order, so this is the order in
            // which documents were appended.
            get { return db.Table<Spine>().OrderBy(i => i.Id).Cast<ICommonSpine>(); }
        }

        #region Reader Api

        public ICommonDocument GetDocument(int id)
        {
            // sqlite-net Get throws when no row has the id; it does not return null.
            return db.Get<Document>(id);
        }
        public ICommonHeader GetHeader(int id)
        {
            return db.Get<Header>(id);
        }

        public ICommonResource? GetResource(int id)
        {
            return db.Get<Resource>(id);
        }

        public ICommonResourceMeta? GetResourceMeta(int id)
        {
            return db.Get<ResourceMeta>(id);
        }

        public IEnumerable<ICommonResourceMeta> GetResourceMetaByType(ResourceType type)
        {
            // The type is stored as an int column. The filter runs in SQL, and ToList executes it
            // at once.
            return db.Table<ResourceMeta>().Where(i => i._Type == (int)type).OfType<ICommonResourceMeta>().ToList();
        }

        #endregion

        #endregion

        #region Content Generation Api

        public void AddResource(ICommonResource resource, ICommonResourceMeta meta)
        {
            try
            {
                db.BeginTransaction();
                // An Id of 0 requests a new id: the current maximum plus one, read inside the
                // transaction. With resources 1..7 present, both the resource and the meta get 8,
                // and the caller's objects are updated with it. A non-zero resource Id is used as
                // given, together with meta.Id.
                if (resource.Id == 0)
                {
                    var maxId = db.CreateCommand($"select coalesce(max(Id), 0) from {nameof(Resource)}").ExecuteScalar<int>();
                    meta.Id = resource.Id = ++maxId;
                }
                db.Insert(new Resource(resource.Id, resource.Value));
                db.Insert(new ResourceMeta(meta.Id, meta.Title, meta.Description, meta.Type));

                db.Commit();
            }
            catch (Exception)
            {
                // Rolls back both inserts so that a resource never exists without its meta row.
                db.Rollback();
                throw;
            }
        }

        public void UpdateResource(ICommonResource resource)
        {
            // Writes a new Resource built from the id and value; the meta row is not changed.
            db.Update(new Resource(resource.Id, resource.Value));
        }

        public void AddDoc(int id, string value)
        {
            db.Insert(new Document(id, value));
        }

        public void UpdateDoc(ICommonDocument content)
        {
            db.Update(new Document(content.Id, content.Value));
        }

        public void AddTerms(IEnumerable<IPanModel> terms)
        {
            // Only ids at or above ContentTermFloorId count toward the maximum, so ids below the
            // floor do not move the generated sequence.
            var maxId = db.CreateCommand($"select coalesce(max(Id), 0) from {nameof(Term)} where {nameof(Term.Id)} >= ?", Term.ContentTermFloorId).ExecuteScalar<int>();

            // Fails before any insert if the generated range is already used up.
            if (maxId >= Term.ContentTermCeilingId)
            {
                throw new ArgumentOutOfRangeException("maxid", maxId, $"maxid {maxId} exceeds {nameof(Term)}.{nameof(Term.ContentTermCeilingId)} {Term.ContentTermCeilingId}");
            }

            try
            {
                db.BeginTransaction();

                foreach (var term in terms)
                {
                    // Positive ids are inserted as given and are not checked against the floor or
                    // the ceiling. Ids of zero or less get the next generated id: if the highest
                    // id at or above the floor is 500, two unnumbered terms become 501 and 502.
                    if (term.Id > 0)
                    {
                        db.Insert(new Term(term.Id, term.Value));
                    }
                    else
                    {
                        // Checked for every generated id. Throwing here rolls back every term in
                        // the batch, including the explicit ones.
                        if (++maxId >= Term.ContentTermCeilingId)
                        {
                            throw new ArgumentOutOfRangeException("maxid", maxId, $"maxid {maxId} exceeds {nameof(Term)}.{nameof(Term.ContentTermCeilingId)} {Term.ContentTermCeilingId}");
                        }
                        db.Insert(new Term(maxId, term.Value));
                    }
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }
        public void AddTerms(IEnumerable<KeyValuePair<int, string>> terms)
        {
            // Same rules as the IPanModel overload, with the key as the requested id.
            var maxId = db.CreateCommand($"select coalesce(max(Id), 0) from {nameof(Term)} where {nameof(Term.Id)} >= ?", Term.ContentTermFloorId).ExecuteScalar<int>();

            if (maxId >= Term.ContentTermCeilingId)
            {
                throw new ArgumentOutOfRangeException("maxid", maxId, $"maxid {maxId} exceeds {nameof(Term)}.{nameof(Term.ContentTermCeilingId)} {Term.ContentTermCeilingId}");
            }

            try
            {
                db.BeginTransaction();

                foreach (var term in terms)
                {
                    if (term.Key > 0)
                    {
                        db.Insert(new Term(term.Key, term.Value));
                    }
                    else
                    {
                        if (++maxId >= Term.ContentTermCeilingId)
                        {
                            throw new ArgumentOutOfRangeException("maxid", maxId, $"maxid {maxId} exceeds {nameof(Term)}.{nameof(Term.ContentTermCeilingId)} {Term.ContentTermCeilingId}");
                        }
                        db.Insert(new Term(maxId, term.Value));
                    }
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        public void AddFields(IEnumerable<KeyValuePair<int, string>> fields)
        {
            // No range limits apply here. Keys of zero or less get max(Id)+1 in input order as
            // InsertAll enumerates the sequence; with a maximum of 10, keys 0, 5 and -1 become 11,
            // 5 and 12.
            var cmd = db.CreateCommand($"select coalesce(max(Id), 0) from {nameof(Field)}");
            int maxId = cmd.ExecuteScalar<int>();
            db.InsertAll(fields.Select(kvp => new Field(kvp.Key <=0 ? ++maxId : kvp.Key, kvp.Value)));
        }
        public void AddField(int fId, string content)
        {
            db.Insert(new Field(fId, content));
        }

        public void AddBookMeta(string name, string value)
        {
            // The id is always generated; with rows 1..4 present, the new row gets 5.
            var id = db.CreateCommand("select coalesce(max(Id), 0) from BookMeta").ExecuteScalar<int>();
            db.Insert(new BookMeta(++id, name, value));
        }
        public void AddBookMetas(IEnumerable<KeyValuePair<string, string>> contents)
        {
            var cmd = db.CreateCommand("select coalesce(max(Id), 0) from BookMeta");
            int maxId = cmd.ExecuteScalar<int>();
            // maxId increments during InsertAll's enumeration, which gives consecutive ids in
            // input order.
            db.InsertAll(contents.Select(c => new BookMeta(++maxId, c.Key, c.Value)));
        }

        public void AddSpine(int documentId)
        {
            // The Spine Id is generated and sets the reading order. documentId is not checked
            // here; SanityCheck reports unknown ones.
            var id = db.CreateCommand("select coalesce(max(Id), 0) from Spine").ExecuteScalar<int>();
            db.Insert(new Spine(++id, documentId));
        }

        public void AddHeader(int id, int parentId, string title, int childCount)
        {
            db.Insert(new Header(id, parentId, title, childCount));
        }

        public void AddFieldRangeToDoc(int fieldId, int documentId, int rangeStartTermIndex, int rangeStartTermCharIndex, int rangeEndTermIndex, int rangeEndTermCharIndex)
        {
            // FieldRangeToDoc's constructor takes the range first and the field and document last,
            // unlike this method's parameters.
            db.Insert(new FieldRangeToDoc(rangeStartTermIndex, rangeStartTermCharIndex, rangeEndTermIndex, rangeEndTermCharIndex, fieldId, documentId));
        }
        public void AddFieldRangeToDocs(int fieldId, int documentId, IEnumerable<ContentRange> ranges)
        {
            // Either all ranges are inserted or none are.
            try
            {
                db.BeginTransaction();

                foreach (var trange in ranges)
                { 
                    db.Insert(new FieldRangeToDoc(trange.Start.TermIndex, trange.Start.TermCharacterIndex, trange.End.TermIndex, trange.End.TermCharacterIndex, fieldId, documentId));
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        public void AddFieldToTerm(int fieldId, HashSet<int> terms)
        {
            db.Insert(new FieldToTerm(fieldId, terms));
        }
        public void AddFieldToTerm(int fieldId, HashSet<string> terms)
        {
            try
            {
                db.BeginTransaction();

                // Term strings are resolved to ids. Strings with no Term row are dropped without
                // error, and an empty result still inserts a FieldToTerm row with an empty set.
                var tIds = new HashSet<int>(db.Table<Term>().Where(t => terms.Contains(t.Value)).Select(t => t.Id));
                    
                db.Insert(new FieldToTerm(fieldId, tIds));

                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Reads TermToDoc, so it only finds documents already added through AddTermToDoc.
        /// </summary>
        public void AddAggTerms(IEnumerable<string> aggTerms)
        {
            try
            {
                db.BeginTransaction();
                var cmd = db.CreateCommand("select coalesce(max(Id), 0) from AggTerm");
                var maxId = cmd.ExecuteScalar<int>();
                foreach(var aggTerm in aggTerms)
                {
                    // Each entry is a prefix: LIKE with a trailing % matches every term that
                    // starts with it, so 'run' covers both 'run' and 'running'. SQLite LIKE
                    // ignores ASCII case, and a % or _ inside the entry acts as a wildcard. The
                    // set keeps each head id only once.
                    var x = new HashSet<int>(db.Query<TermToDoc>("select * from TermToDoc where TermId in (select Id from Term where Value LIKE ? || '%')", aggTerm).Select(x => x.HeadId));
                    db.Insert(new AggTerm(++maxId, aggTerm, x));
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        public void AddTermToDoc(int documentId, int[] contentList)
        {
            try
            {
                db.BeginTransaction();

                // The position is the index in the array, starting at 0.
                for (int i = 0; i < contentList.Length; i++)
                {
                    db.Insert(new TermToDoc(documentId, contentList[i], i));
                }
                // Stores the term count rather than the last index: three terms at positions 0..2
                // store 3. It is written in the same transaction as the terms.
                KeyLastPositionForDoc(documentId, contentList.Length);

                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }
        public void AddTermToDoc(int documentId, IEnumerable<string> contentList)
        {
            try
            {
                db.BeginTransaction();
                int position = 0;
                foreach (var content in contentList)
                {
                    // This insert-select resolves each string to Term rows. A string with no Term
                    // adds nothing but still uses up a position, which leaves a gap; a string
                    // matching several Term rows adds several rows at the same position. This
                    // overload writes no LastPositionForDoc row.
                    db.Execute("insert into TermToDoc (HeadId, TermId, Position) select ?, Id, ? from Term where Value = ?", documentId, position++, content);
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        public void AddTermToTitle(int documentId, int[] contentList)
        {
            try
            {
                db.BeginTransaction();
                // Positions match those of AddTermToDoc, but no last position is recorded.
                for (int i = 0; i < contentList.Length; i++)
                {
                    db.Insert(new TermToTitle(documentId, contentList[i], i));
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }
        public void AddTermToTitle(int documentId, IEnumerable<string> contentList)
        {
            try
            {
                db.BeginTransaction();
                int position = 0;
                foreach (var content in contentList)
                {
                    // Same resolution as the string overload of AddTermToDoc: unknown strings
                    // leave a gap in the positions.
                    db.Execute("insert into TermToTitle (HeadId, TermId, Position) select ?, Id, ? from Term where Value = ?", documentId, position++, content);
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        public void KeyLastPositionForDoc(int headId, int lastPosition)
        {
            // Called by the array overload of AddTermToDoc; it can also be called directly to
            // record a document's term count.
            db.Insert(new LastPositionForDoc(headId, lastPosition));
        }

        #endregion
    }
}
