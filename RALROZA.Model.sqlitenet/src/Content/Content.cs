/*
 * Reads a book stored in a SQLite database through one connection that every method shares.
 * Documents are ordered by the Spine table. Single-step navigation first maps the reader's current
 * document id to its spine row, then loads the neighbouring spine row joined with its Document. It
 * writes the new ids and text back into the IReaderStat it was given. Resources, fields and terms
 * are looked up by key or by query. Once Dispose runs, the connection is released and the instance
 * can no longer be used.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;
using RALROZA.Utility.Interfaces;
using RALROZA.Views.Interfaces;
using SQLite;

namespace RALROZA.Model.sqlitenet.Content;

public sealed class Content : IContent, IDisposable
{
    /// <summary>
    ///     Query for selecting a term.
    /// </summary>
    private const string SQLITE_QUERY_TERM =
        "SELECT * FROM Term WHERE Value LIKE ? ESCAPE '{0}'";

    /// <summary>
    ///     Query to determine the positional document for the spine.
    /// </summary>
    private const string PositionQuery =
        "SELECT Spine.Id,Spine.Document From Spine WHERE Spine.Document = {0}";

    /// <summary>
    ///     Query to select the spine document for a spine id.
    /// </summary>
    private const string SpineDocQuery = @"SELECT Spine.Id,Spine.Document,Document.Value From Document, Spine WHERE Document.Id = Spine.Document AND Spine.Id = {0}";

    /// <summary>
    ///     Query to determine the next Spine document.
    /// </summary>
    private const string SpineDocMultiNext = @"SELECT Spine.Id,Spine.Document,Document.Value From Document, Spine WHERE Document.Id = Spine.Document AND Spine.Id > ? ORDER BY Spine.Id LIMIT ?";

    /// <summary>
    ///     Query to determine the previous Spine document.
    /// </summary>
    private const string SpineDocMultiPrev = @"SELECT Spine.Id,Spine.Document,Document.Value From Document, Spine WHERE Document.Id = Spine.Document AND Spine.Id < ? ORDER BY Spine.Id DESC LIMIT ?";

    private const string GetResourceByNameQuery = @"SELECT Resource.Value From Resource, ResourceMeta WHERE Resource.Id = ResourceMeta.Id AND ResourceMeta.Title = ?";

    private const string GetResourceByTypeQuery = "SELECT Resource.Id,Resource.Value From Resource , ResourceMeta WHERE Resource.Id = ResourceMeta.Id AND ResourceMeta._Type = {0}";

    /// <summary>
    ///     Query for selecting a position.
    /// </summary>
    private const string SpineDocQueryByDoc =
       "SELECT Spine.Id as Id,Document.Id as Document,Document.Value From Document LEFT JOIN Spine ON Document.Id = Spine.Document WHERE Document.Id = {0}";

    /// <summary>
    /// This connection is shared by every query. It is set to null only by Dispose(true).
    /// </summary>
    private SQLiteConnection db { get; set; }

    public Content(string filePath, string key) : this(SqliteHelper.CreateConnection(filePath, key)) { }

    public Content(SQLiteConnection db)
    {
        this.db = db;
        // Rejects a null connection, which also covers the file path constructor if the helper
        // returns null.
        if (this.db == null)
            throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");
    }

    /// <summary>
    /// Dispose(false) releases nothing. The connection is freed only through Dispose() or Close().
    /// </summary>
    ~Content()  
    {
        Dispose(false);
    }

    public void Close()
    {
        if (db != null)
        {
            // An open transaction is rolled back before closing, so uncommitted changes are
            // dropped rather than kept.
            if (db.IsInTransaction)
                db.Rollback();

            db.Close();
        }
    }

    public IEnumerable<ITerm> Terms
    {
        // Returns a lazy table query, so each enumeration runs a new read against the database.
        get { return db.Table<Term>(); }
        set { }
    }

    public string GetNextDocument(IReaderStat headerCopy)
    {
        // First throws if the current HeadId has no spine row. The same happens on the next line
        // when no spine row follows, for example past the last document. Example: HeadId 40 on
        // spine 7 loads spine 8.
        Spine Queried = db.Query<Spine>(string.Format(PositionQuery, headerCopy.HeadId)).First();
        SpineDoc x = db.Query<SpineDoc>(string.Format(SpineDocQuery, Queried.Id + 1)).First();
        headerCopy.HeadId = x.Document;
        headerCopy.SpineId = x.Id;
        headerCopy.Content = x.Value;
        return x.Value;
    }

    public IEnumerable<ISpineDoc> GetSeveralNextDocuments(int spineId, int count)
    {
        // Returns up to count rows with ids above spineId, in ascending order. For example,
        // spineId 10 and count 3 give 11, 12 and 13.
        return db.Query<SpineDoc>(SpineDocMultiNext, spineId, count).ToArray();
    }

    public IEnumerable<ISpineDoc> GetSeveralPrevDocuments(int spineId, int count)
    {
        // Results run in descending order, so the nearest earlier document comes first. For
        // example, spineId 10 and count 3 give 9, 8 and 7.
        return db.Query<SpineDoc>(SpineDocMultiPrev, spineId, count).OfType<ISpineDoc>().ToArray();
    }

    public string GetPreviousDocument(IReaderStat headerCopy)
    {
        Spine Queried = db.Query<Spine>(string.Format(PositionQuery, headerCopy.HeadId)).First();
        // Mirrors GetNextDocument, stepping to spine Id minus one. It throws before the first
        // document.
        SpineDoc x = db.Query<SpineDoc>(string.Format(SpineDocQuery, Queried.Id - 1)).First();
        headerCopy.HeadId = x.Document;
        headerCopy.SpineId = x.Id;
        headerCopy.Content = x.Value;
        return x.Value;
    }

    public string GetDocument(IReaderStat original)
    {
        try
        {
            // The LEFT JOIN still returns a document that is not in the spine. Any failure is
            // written to the console and gives an empty string, leaving original unchanged.
            SpineDoc x = db.Query<SpineDoc>(string.Format(SpineDocQueryByDoc, original.HeadId)).First();
            original.SpineId = x.Id;
            original.Content = x.Value;
            return x.Value;
        }
        catch (SQLiteException e) { Console.WriteLine(e.ToString()); return string.Empty; }
        catch (Exception e) { Console.WriteLine(e.ToString()); return string.Empty; }
    }

    public string GetDocumentContent(int headId)
    {
        // Find returns null for a missing id, which maps here to an empty string instead of an
        // exception.
        Document doc = db.Find<Document>(headId);
        if (doc != null)
            return doc.Value;
        else
            return string.Empty;
    }

    public ITitleDocIdRef GetDocumentIdReference(int docIdRefId)
    {
        // Get throws when no row has the key, unlike Find.
        return db.Get<TitleDocIdRef>(docIdRefId);
    }

    public IContentSegment CreateContentSegment(IReaderStat readerStat)
    {
        // Copies the reader state into a new segment, including its first and last flags.
        return new ContentSegment
        {
            Content = readerStat.Content,
            SpineId = readerStat.SpineId,
            HeadId = readerStat.HeadId,
            IsFirst = readerStat.IsFirstContent,
            IsLast = readerStat.IsLastContent
        };
    }
    public IResource GetResource(int resourceId)
    {
        return db.Get<Resource>(resourceId);
    }

    public IResource GetResourceByName(string resourceName)
    {
        // FirstOrDefault yields null when no resource has that title.
        return db.Query<Resource>(GetResourceByNameQuery, resourceName).FirstOrDefault();
    }

    public IEnumerable<IResource> GetResourcesByType(ResourceType resourceType)
    {
        return db.Query<Resource>(string.Format(GetResourceByTypeQuery, ((int)resourceType).ToString())).OfType<IResource>();
    }

    public IEnumerable<IResource> GetAboutResources(IEnumerable<int> ids)
    {
        // Builds a comma-separated IN list from the ids. Only ids that also have a ResourceMeta
        // row are returned.
        return db.Query<Resource>($"SELECT Resource.Id,Resource.Value From Resource , ResourceMeta WHERE Resource.Id = ResourceMeta.Id AND Resource.Id in ("+String.Join(",", ids)+")").OfType<IResource>();
    }


    public string GetField(int fId)
    {
        return db.Get<Field>(fId).Value;
    }

    public IEnumerable<IField> GetFields()
    {
        return db.Table<Field>().ToList();
    }

    public string GetTermString(int tId)
    {
        return db.Get<Term>(tId).Value;
    }

    public List<string> GetTerm(string search)
    {
        // The "%" wildcard makes this a prefix search. For example, "cat" matches "cat" and
        // "category".
        return FindTerms(search, "%").Select(term => term.Value).ToList();
    }

    /// <summary>
    ///     Queries the database for terms matching the input string
    /// </summary>
    private List<Term> FindTerms(string term, string wildcard)
    {
        // Escaping runs before the wildcard is appended, so only the appended "%" acts as a
        // wildcard.
        string sESCAPED = SQLiteUtility.SqliteEscape(term);
        if (!string.IsNullOrEmpty(wildcard))
        {
            sESCAPED += wildcard;
            // Uses the backslash as the LIKE escape character, which the escaped term is passed
            // with.
            return db.Query<Term>(string.Format(SQLITE_QUERY_TERM, @"\"), sESCAPED);
        }
        // With no wildcard, the escaped term is compared by plain equality.
        return db.Query<Term>("SELECT * FROM Term WHERE value = ?", sESCAPED);
    }

    /// <summary>
    /// Make a query and return the needed content.
    /// </summary>
    public IEnumerable<IIntValuePair> MatchTerms(IList<IQueryToken> term)
    {
        // The query tokens are turned into a single LIKE pattern and run with the same backslash
        // escape.
        return db.Query<Term>(string.Format(SQLITE_QUERY_TERM, @"\"), SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>();
    }

    public ISpine GetSpine(int id)
    {
        return db.Find<Spine>(id);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // Nulling db afterwards makes repeated Dispose calls do nothing.
        if (disposing && db is not null)
        {
            if (db.IsInTransaction)
                db.Rollback();
            db.Dispose();
            db = null;
        }
    }
}
