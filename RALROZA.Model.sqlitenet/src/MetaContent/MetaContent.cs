/*
 * Wraps an SQLite index connection and answers read-only questions about it: which terms and
 * fields match a LIKE pattern, where terms occur by header and position, how headers map to spine
 * order, the header tree with its titles, and resource records. A constructor opens or takes a
 * connection, then Load fills shared in-memory maps (header to spine, spine to header, every
 * header id, last positions per head). Later queries rely on those maps for sorting, existence
 * checks and lookups, so they assume Load has run and Dispose has not. Header ids link the tables,
 * appearing as HeadId, Document or Parent.
 */
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using RALROZA.Model.sqlitenet.ComPipeline;
using RALROZA.Common;
using RALROZA.Utility.Interfaces;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Utility;
using System.Text;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.MetaContent;

namespace RALROZA.Model.sqlitenet.MetaContent
{
	/// <summary>
	/// A Model wrapper to access MetaContent
	/// </summary>
	public sealed class MetaContent : IMetaContent, IDisposable
	{
		/// <summary>
		/// PLEASE VERIFY THAT '%' is never used in Term\Field as this will error
		/// also forces query syntax on override of "%" in LIKE
		/// `' OR '1'= '1`    prevents sql injection attacks
		/// </summary>
		private const string SQLITE_QUERY_TERM = "SELECT * FROM Term WHERE Value LIKE ? ESCAPE '{0}' AND Id <= '{1}' ORDER BY Value";
		/// <summary>
		/// string.Format puts the escape character into {0}, and the pattern itself is bound to the
		/// ? parameter. Unlike the term query, there is no id ceiling here.
		/// </summary>
		private const string SQLITE_QUERY_FIELD = "SELECT * FROM Field WHERE Value LIKE ? ESCAPE '{0}' ORDER BY Value";

		/// <summary>
		/// Cached spine bounds, where zero means not yet read. The properties below query once and
		/// reuse the value.
		/// </summary>
		private int maxSpineId = 0;
		private int minSpineId = 0;

		private readonly ILogManager logger;

		private const string ExtendedHeaderQuery = "SELECT Spine.Id as SpineId,Header.Id,Header.Parent,Header.Value,Header.ChildCount FROM Header LEFT JOIN Spine ON Header.Id = Spine.Document WHERE Header.Id = {0}";
		/// <summary>
		/// GetRelatedHighlights formats this with the first field id, then appends the OR clause
		/// below once for each further id.
		/// </summary>
		private const string SqliteQueryRelatedHighlights = "SELECT * FROM FieldRangeToDoc WHERE FieldId = '{0}'";
		private const string SqliteQueryRelatedHighlightsSupplementy = " OR FieldId = '{0}'";

		/// <summary>
		/// Loads every TermToDoc row for the given terms and sorts them in memory by spine id, then
		/// HeadId, then Position. Headers with no spine entry get -1, so they sort first. For
		/// example, if head 9 has no spine entry and head 7 is at spine 3, head 9's rows come
		/// before head 7's.
		/// </summary>
		public IEnumerable<ITermToDoc> GetAllDocOccurences(IEnumerable<int> TermIds)
		{
			//  query is always for all occurrences
			//  results are returned in order sorted as <spine order> <headid> <position>
			var terms = new HashSet<int>(TermIds);
			// ToList materialises the rows, so the ordering below runs in memory against
			// HeaderToSpine.
			var catDocPair = this.db.Table<TermToDoc>().Where(x => terms.Contains(x.TermId)).ToList(); 

			return catDocPair.OrderBy(x => HeaderToSpine.ContainsKey(x.HeadId) ? HeaderToSpine[x.HeadId] : -1).ThenBy( X => X.HeadId ).ThenBy( X => X.Position ) ;
		}

		/// <summary>
		/// DISTINCT returns each head once, whatever the number of occurrences; GetDocumentsForTerm
		/// uses this query.
		/// </summary>
		private const string docsForTermsQuery = "Select DISTINCT(TermToDoc.HeadId) FROM TermToDoc WHERE TermToDoc.TermId IN ({0}) ";
		/// <summary>
		/// Same ordering as GetAllDocOccurences, but restricted to the given heads through IN
		/// lists. Both input sequences are deduplicated into sets first.
		/// </summary>
		public IEnumerable<ITermToDoc> GetAllDocOccurencesWithin(IEnumerable<int> TermIds, IEnumerable<int> DocIds)
		{
			//  query is always for all occurrences
			//  results are returned in order sorted as <spine order> <headid> <position>
			var terms = new HashSet<int>(TermIds);
			var dids = new HashSet<int>(DocIds);

			const string query = "SELECT * FROM TERMTODOC WHERE TermId IN ({0}) and HeadId IN ({1})";
			Stopwatch sw = new Stopwatch();
			sw.Start();
			var catDocPair = db.Query<TermToDoc>(string.Format(query, string.Join(",", terms), string.Join(",", dids))).ToList();
			sw.Stop();
			logger.InfoFormat("Searching through {0} document rows in GetAllDocOccurencesWithin took {1} ms", dids.Count, sw.ElapsedMilliseconds);

			return catDocPair.OrderBy(x => HeaderToSpine.ContainsKey(x.HeadId) ? HeaderToSpine[x.HeadId] : -1).ThenBy(X => X.HeadId).ThenBy(X => X.Position);
		}

		/// <summary>
		/// Unlike the other occurrence queries, SQL orders these rows by HeadId and then Position,
		/// not by spine order. OfType casts each row to the interface lazily.
		/// </summary>
		public IEnumerable<ITermToDoc> GetAllDocOccurencesWithinIndexed(IEnumerable<int> TermIds, IEnumerable<int> headId)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			IEnumerable <ITermToDoc> rv = db.Query<TermToDoc>("SELECT * FROM TERMTODOC WHERE HeadID in ("+ String.Join(",",headId)+") AND TermId in (" + String.Join(",", TermIds) + ") ORDER BY HeadId, Position").OfType<ITermToDoc>();
			sw.Stop();
			logger.Debug("DOING THE SELECT QUERY TOOK " + sw.ElapsedMilliseconds.ToString() + " FOR A TOTAL OF " +  headId.Count().ToString() + " Heads");
			return rv;
		}

		/// <summary>
		/// GROUP BY returns each matching head once. The LEFT JOIN to Spine keeps heads that have
		/// no spine entry.
		/// </summary>
		public IEnumerable<int> GetAllDocsForTermWithin(IEnumerable<int> TermIds, IEnumerable<int> DocIds)
		{
			string strSql = "SELECT TermToDoc.HeadId FROM TermToDoc LEFT JOIN Spine ON TermToDoc.HeadId = Spine.Document " + " WHERE "
					+ "TERMID IN (" + string.Join(",", TermIds) + ") AND TermToDoc.HeadId IN (" + string.Join(",", DocIds) + ") GROUP BY TermToDoc.HeadId";
			return this.db.Query<TermToDoc>(strSql).Select(X => X.HeadId);
		}

		/// <summary>
		/// The spine range is inclusive and is returned as header ids from the Document column. For
		/// example, 5 and 7 give the documents at spine ids 5, 6 and 7.
		/// </summary>
		public IEnumerable<int> GetDocumentRange(int startingSpine, int endingSpine)
		{
			string strSql = "SELECT * FROM Spine WHERE Id >= " + startingSpine + " AND Id <= " + endingSpine;
			return this.db.Query<Spine>(strSql).Select(X => X.Document);
		}

		/// <summary>
		/// Maps each head to its highest term position. Returns null if the query throws.
		/// </summary>
		public Dictionary<int, int> GetLastPositionWithinDocs(IEnumerable<int> withinHeadIds)
		{
			string strSql = string.Format("SELECT HeadId, MAX(Position) as Position FROM TERMTODOC WHERE HeadId in ({0}) GROUP BY HEADID", String.Join(",", withinHeadIds));
			try
			{
				return this.db.Query<TermToDoc>(strSql).ToDictionary(X => X.HeadId, X => X.Position);
			}
			catch (Exception e)
			{ 
				Console.WriteLine(e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Returns the row at the highest position in the head, or null when the head has no rows
		/// or the query throws.
		/// </summary>
		public ITermToDoc GetLastTermToDocOfDoc(int headId)
		{
			string strSql = string.Format("SELECT * FROM TERMTODOC WHERE HeadId = {0} AND Position in (SELECT MAX(Position) FROM TermToDoc WHERE HeadId={0})", headId);
			try
			{
				return this.db.Query<TermToDoc>(strSql).FirstOrDefault();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
		}

		//  Get headers without a spine entry whose parent is one of the provided headers
		public IEnumerable<int> GetSpinelessHeadersForOwners(IEnumerable<int> ownersHeadId)
		{
			// Spine.Id IS null after the outer join keeps only headers that have no spine row.
			string strSql = string.Format("SELECT Header.Id,Header.parent FROM Header LEFT OUTER JOIN Spine ON Header.Id = Spine.Document WHERE Spine.Id IS null AND Header.Parent IN ({0})", string.Join(",", ownersHeadId));
			return this.db.Query<Header>(strSql).Select(X => X.Id);

		}

 		/// <summary>
 		/// Returns the terms in an inclusive window: position 50 with range 3 covers 47 through 53.
 		/// Position is aliased to Id and the term text to Value, so rows fit the Term shape.
 		/// </summary>
 		public IEnumerable<IIntValuePair> GetTermsAroundPositionInHead(int headId, int position, int range)
		{
			string strSql = "Select TermToDoc.Position As 'Id', Term.Value as 'Value' From TermToDoc Join Term On Term.Id = TermToDoc.TermId Where TermToDoc.HeadId = " +
				headId.ToString() + " And TermToDoc.Position >= " + (position - range).ToString() + " And TermToDoc.Position <= " + (position + range).ToString();
			return this.db.Query<Term>(strSql).OfType<IIntValuePair>();
		}


		/// <summary>
		/// Returns the heads whose titles contain the term, according to TermToTitle.
		/// </summary>
		public HashSet<int> GetTitlesForTerm(int termId)
		{
			return new HashSet<int>(this.db.Table<TermToTitle>().Where(x => x.TermId == termId).Select(x => x.HeadId));
		}

		/// <summary>
		/// Lazily reads the largest spine id; First throws if Spine is empty. A stored id of 0
		/// would be re-queried on every access.
		/// </summary>
		public int MaxSpineId
		{
			get
			{
				if (this.maxSpineId == 0)
				{
					this.maxSpineId = this.db.Query<Spine>("Select * from Spine where Id in (Select MAX(Id) From Spine)").First().Id;
				}
				return this.maxSpineId;
			}
		}

		public int MinSpineId
		{
			get
			{
				if (this.minSpineId == 0)
				{
					this.minSpineId = this.db.Query<Spine>("Select * from Spine where Id in (Select MIN(Id) From Spine)").First().Id;
				}
				return this.minSpineId;
			}
		}

		/// <summary>
		/// Returns null when no TitleDocIdRef row has this header id.
		/// </summary>
		public string TranslateHeaderToPersistentDoc(int headId)
		{
			var title = this.db.Table<TitleDocIdRef>().FirstOrDefault((X) => X.Id == headId);
			return title?.Value;
		}

		/// <summary>
		/// Returns -1 when the persistent document string is not found.
		/// </summary>
		public int TranslatePersistentDocToHeader( string persistentDoc)
		{
			var title =  this.db.Table<TitleDocIdRef>().FirstOrDefault((X) => X.Value==  persistentDoc);
			if (title!=null)
				return title.Id;
			return -1;
		}

		/// <summary>
		/// Returns null if the connection does not implement IConnection.
		/// </summary>
		public IConnection GetConnection()
		{
			return (db as IConnection);
		}

		/// <summary>
		/// Rolls back any open transaction before closing. db stays set, so a later Dispose still
		/// reaches the connection.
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

		private SQLiteConnection db { get; set; }

		/// <summary>
		/// Constructor that opens the db connection from a file
		/// </summary>
		public MetaContent(string filePath, string key, ILogManager logger, bool loadAll = true) : this(SqliteHelper.CreateConnection(filePath, key),logger, loadAll)
		{
		}

		/// <summary>
		/// Constructor that provides loaded db connection
		/// </summary>
		/// <param name="db"></param>
		public MetaContent(SQLiteConnection db, ILogManager logger , bool loadAll = true)
		{
			// Throws when the given connection is null.
			this.db = db;
			if (this.db == null)
				throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");
			this.logger = logger;
			rootHeaders = new List<IExtendedHeader>();
			// Load runs during construction, so the maps are ready before any query.
			this.Load(loadAll);
		}

		/// <summary>
		/// Opens a connection with the given path and key, makes sure a Spine table exists, and
		/// closes it in finally even on failure. The instance is left without a connection or any
		/// maps.
		/// </summary>
		public MetaContent(string databasePath, string key)
		{
			SQLiteConnection connection = null;

			try
			{
				connection = SqliteHelper.CreateConnection(databasePath, key);

				connection.CreateTable<Spine>();
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}
		}

		/// <summary>
		/// Calls Dispose(false), which leaves the connection untouched.
		/// </summary>
		~MetaContent()
		{
			this.Dispose(false);
		}


		/// <summary>
		/// Lists a parent's children with their spine ids, in spine order. Children without a spine
		/// row have a null SpineId, which SQLite sorts first in ascending order.
		/// </summary>
		public static string ExtendedChildrenHeaderQuery = "SELECT Spine.Id as SpineId,Header.Id,Header.Parent,Header.Value,Header.ChildCount FROM Header LEFT JOIN Spine ON Header.Id = Spine.Document WHERE Header.Parent = {0} ORDER BY Spine.Id ASC";


		/// <summary>
		/// Loads root headers (parent 0), all header ids and the spine and position maps. With
		/// loadAll, it then walks the tree breadth first, issuing the child query for every header
		/// that has children. Untitled children are filtered out by the default withTitleOnly, so
		/// their branches are not walked.
		/// </summary>
		private void Load(bool loadAll)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			rootHeaders = GetChildrenHeadersForParent(0).ToList();
			everyDoc = this.db.Table<Header>().Select(x => x.Id).ToArray();

			// ToDictionary throws on a duplicate key, so each header may appear in Spine only
			// once.
			this.HeaderToSpine = this.db.Table<Spine>().ToDictionary(X => X.Document, X => X.Id);
			this.SpineToHeader = this.db.Table<Spine>().ToDictionary(X => X.Id, X => X.Document);
			this.AllLastDocPositions = this.db.Table<LastPositionForDoc>().ToDictionary( X => X.HeadId , X => X.LastPosition);
			
			if (loadAll)
			{
				try
				{
					//get all document headers with children
					Queue<int> ToBeLoaded = new Queue<int>(rootHeaders.Where(X => X.ChildCount > 0).Select(X => X.Id));
					Stopwatch sw2 = new Stopwatch();
					sw2.Start();
					while (ToBeLoaded.Count() > 0)
					{
						var x = GetChildrenHeadersForParent(ToBeLoaded.Dequeue()).Where(X => X.ChildCount > 0).Select(X => X.Id).ToList();
						x.ForEach(X => ToBeLoaded.Enqueue(X));
					}
					sw2.Stop();
					Console.WriteLine("@#$%^%$#@!@#$%^$#@#$%^%$#@#$%^&^%$#@#$%^& toc loaded : " + sw2.Elapsed.ToString());
				}
				catch (Exception exc)
				{
					// Exceptions during the walk are swallowed, and logged only when a logger
					// exists, so construction still completes.
					if (this.logger != null)
						this.logger.DebugFormat("likely threading error from closing too quickly a book being loaded details: \n{0} ", exc.ToString());
				}
			}

			sw.Stop();
			if (this.logger != null)
				this.logger.Debug("Time required for MetaContent to load: " + sw.ElapsedMilliseconds);
		}


		public IEnumerable<IExtendedHeader> RootHeaders { get { return rootHeaders; } }

		/// <summary>
		/// db.Get throws when no row has this key.
		/// </summary>
		public IResourceMeta GetResource(int resourceId)
		{
			return db.Get<ResourceMeta>(resourceId);
		}

		public IResourceMeta GetResourceByTitle(string resourceName)
		{
			// Returns null when no resource has this title.
			return db.Table<ResourceMeta>().Where(resource => resource.Title == resourceName).FirstOrDefault();
		}

		public IEnumerable<IResourceMeta> GetResourcesByType(ResourceType resourceType)
		{
			// The type is stored as an int and compared with the enum's value.
			return db.Table<ResourceMeta>().Where(resource => resource._Type == (int)resourceType);
		}

		public IEnumerable<int> GetTermsForDocument(int headId)
		{
			// Materialises the head's term ids in positional order.
			return this.db.Table<TermToDoc>().Where(x => x.HeadId == headId).OrderBy(x => x.Position).Select(x => x.TermId).ToArray();
		}

		public IEnumerable<ITermToDoc> GetAllOccurencesForHead(int headId, IEnumerable<int> TermIds)
		{
			string query =  "SELECT * FROM TERMTODOC WHERE HeadID =" + headId.ToString() + " AND TermId in (" + String.Join(",", TermIds) + ") ORDER BY HeadId, Position" ;  
			return this.db.Query<TermToDoc>(query);
		}

		public IMetaDocument GetMetaDocument(int headId)
		{
			return new MetaDocument(headId, this.GetTermsForDocument(headId));
		}

		/// <summary>
		/// Returns a collection of documents in headid form that contain any of the terms
		/// </summary>
		/// <param name="termId"></param>
		/// <returns></returns>
		public HashSet<int> GetDocumentsForTerm(IEnumerable<int> termId)
		{
			var query = string.Format(docsForTermsQuery, string.Join(",", termId));
			// Each head appears at most once in the returned set.
			return new HashSet<int>(this.db.Query<TermToDoc>(query).Select((x) => x.HeadId));
		}

		public ITermToDoc GetTermAtPositionInDoc(int headId, int termIndex)
		{
			// Returns null when no term sits at exactly this position in the head.
			return db.Table<TermToDoc>().Where(T => T.HeadId == headId && T.Position == termIndex).FirstOrDefault();
		}

		/// <summary>
		/// Holds every header id; Contains on this array is a linear scan.
		/// </summary>
		private int[] everyDoc;
		private List<IExtendedHeader> rootHeaders;

		//  Following are backend stuff
		public IEnumerable<IExtendedHeader> GetChildrenHeadersForParent(int parentKey, bool withTitleOnly = true)
		{
			// By default, drops children whose title is empty or whitespace.
			var rv = db.Query<ExtendedHeader>(string.Format(ExtendedChildrenHeaderQuery, parentKey));
			if (withTitleOnly)
				return rv.Where (x => ! String.IsNullOrWhiteSpace (x.Value)); 

			return rv;
		}
		

		public IExtendedHeader GetHeader(int key)
		{
			// Find returns null when the header is missing. The spine row is loaded only when
			// HeaderToSpine knows the header.
			var header = db.Find<Header>(key);
			Spine spine = null;
			if (HeaderToSpine.ContainsKey(key))
			{
				spine = db.Find<Spine>(HeaderToSpine[key]);
			}
			return new ExtendedHeader(header, spine);
		}

		/// <summary>
		/// Counts titled descendants, replacing each untitled child by the count of its own titled
		/// descendants. For example, a titled child A plus an untitled child B with two titled
		/// children gives 3.
		/// </summary>
		public int CountChildTitles(int headId)
		{
			IEnumerable<IExtendedHeader> children = GetChildrenHeadersForParent(headId, false);
			int count = 0;
			foreach (IHeader header in children)
			{
				if (!string.IsNullOrEmpty((header as ExtendedHeader).Value))
					count++;
				else
					count += CountChildTitles((header as ExtendedHeader).Id);
			}
			return count;
		}

		public int GetHeaderCount()
		{
			return this.everyDoc.Count();
		}

		public FieldToTerm GetFieldToTerm(int fieldId)
		{
			return db.Get<FieldToTerm>(fieldId);
		}

		/// <summary>
		/// Groups FieldRangeToDoc rows by DocId, and returns an empty dictionary for null or empty
		/// input. For example, ids {4,9} build the clause FieldId = '4' OR FieldId = '9'.
		/// </summary>
		public Dictionary<int, List<IHitConnectorRange>> GetRelatedHighlights(HashSet<int> fieldIds)
		{
			Dictionary<int, List<IHitConnectorRange>> rv = new Dictionary<int, List<IHitConnectorRange>>();
			if ((fieldIds == null) || (fieldIds.Count == 0))
				return rv;

			StringBuilder fieldQuery = new StringBuilder();
			fieldQuery.AppendFormat(SqliteQueryRelatedHighlights, fieldIds.First());

			foreach (int val in fieldIds.Skip(1))
			{
				fieldQuery.AppendFormat(SqliteQueryRelatedHighlightsSupplementy, val);
			}

			foreach (FieldRangeToDoc f2d in db.Query<FieldRangeToDoc>(fieldQuery.ToString()))
			{
				if (!rv.Keys.Contains(f2d.DocId))
					rv.Add(f2d.DocId, new List<IHitConnectorRange>());
				rv[f2d.DocId].Add(new HitConnectorRange(f2d, global::Common.Utility.HitConnectorType.Field));
			}

			return rv;
		}

		public IEnumerable<ITermToDoc> GetTermToDocForTerms(IEnumerable<int> termIds)
		{
			return db.Query<TermToDoc>(string.Format("SELECT * FROM TermToDoc WHERE TermId in ({0}) ORDER BY HeadId", string.Join(",",termIds))).OfType<ITermToDoc>();
		}

		public IEnumerable<IIntValuePair> GetTerms(IEnumerable<int> termIds)
		{
			return db.Query<Term>(string.Format("Select * From Term Where Id in ({0})",  string.Join(",",termIds))).OfType<IIntValuePair>();
		}


		/// <summary>
		/// Builds the path upward by prepending ancestor titles, with the separator placed only
		/// between titles. A negative maxTitleLength returns null, and an unknown head returns an
		/// empty string. withoutFirst skips the first titled header met, whether that is the start
		/// or an ancestor.
		/// </summary>
		public string GetTitlePath(string collectionId, int headId, string pathSeparator, int maxTitleLength, string titleTruncationString, bool withoutFirst = false)
		{
			StringBuilder titlePath = new StringBuilder();
			if (maxTitleLength < 0)
				return null;

			if (!this.everyDoc.Contains(headId))
				return titlePath.ToString();
			IHeader head = GetHeader(headId);
			if (! String.IsNullOrWhiteSpace(head.Value))
			{
				if (withoutFirst)
					withoutFirst = false;
				else
					titlePath.Insert(0, head.Value);
			}

			string rv;
			// nearestTitledAncestorPending stays true until the first titled ancestor has been handled, so neither
			// the start title nor the nearest titled ancestor is truncated.
			bool nearestTitledAncestorPending = true;
			while (head.Parent!=0)
			{
				head = GetHeader(head.Parent);			//db call...  
				if (! String.IsNullOrWhiteSpace (head.Value))
				{
					rv = head.Value;
					if ((maxTitleLength != 0) &&
						(rv.Length > maxTitleLength) &&  ( ! nearestTitledAncestorPending ))
					{
						// With maxTitleLength 10 and suffix "...", a 17-character title keeps its
						// first 7 characters plus "...", for 10 in total. A maxTitleLength of 0
						// disables truncation.
						rv = rv.Substring(0, maxTitleLength - titleTruncationString.Length) + titleTruncationString;
					}
					if (withoutFirst)
						withoutFirst = false;
					else
					{
						if (titlePath.Length > 0)
							titlePath.Insert(0, pathSeparator);
						titlePath.Insert(0, rv);
					}
					nearestTitledAncestorPending = false;
				}
			}
			return titlePath.ToString();
		}

		/// <summary>
		/// Returns the header's own title, or failing that the nearest titled ancestor's, or an
		/// empty string.
		/// </summary>
		public string GetTitle(int headId)
		{
			string title = string.Empty;
			if (!this.everyDoc.Contains(headId))
				return title;
			IHeader head = GetHeader(headId);
			if (head == null)
				return title;
			if (!string.IsNullOrWhiteSpace(head.Value))
				title = head.Value;
			else
			{
				while (head.Parent != 0)
				{
					head = GetHeader(head.Parent);
					if (!string.IsNullOrWhiteSpace(head.Value))
					{
						title = head.Value;
						break;
					}
				}
			}
			return title;
		}

		public IEnumerable<IIntValuePair> ResolveTermTermList(IList<IQueryToken> term)
		{
			// SqliteTerminize builds the bound LIKE pattern, with backslash as the escape
			// character. Only term ids at or below Term.ContentTermCeilingId match.
			return this.db.Query<Term>(string.Format(SQLITE_QUERY_TERM, "\\", Term.ContentTermCeilingId), SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>();
		}

		public IEnumerable<ITermToDoc> FinalizeAllTermOccurencesForNotes(IEnumerable<IMetaNote> metaNotes, IEnumerable<ITermToDoc> allTermOccurrences)
		{
      // Copies the input into a new list, so the caller's sequence is not changed.
      List <ITermToDoc> tmpAllTermOccurrences = allTermOccurrences.ToList();
			foreach ( IMetaNote mn in metaNotes )
			{
        // Each note adds an entry carrying only its HeadId, so the note's document shows up among
        // the occurrences.
        ITermToDoc ttd = new TermToDoc();
        ttd.HeadId = mn.DocumentId;
        // Termposition and termId should never be assigned or check against.
        tmpAllTermOccurrences.Add(ttd);
			}
	
			return tmpAllTermOccurrences;
		}

		public IEnumerable<IIntValuePair> ResolveFieldTermList(IList<IQueryToken> term)
		{
			// Same pattern handling as the term lookup, but over the Field table with no id
			// ceiling.
			return this.db.Query<Field>(string.Format(SQLITE_QUERY_FIELD,  "\\"), SqliteHelper.SqliteTerminize(term)).OfType<IIntValuePair>();
		}

		public ICollection<int> EveryDoc => everyDoc;

		/// <summary>
		/// Filled by Load and cleared to null by Dispose.
		/// </summary>
		public Dictionary<int, int> SpineToHeader { get; set; }
		public Dictionary<int, int> HeaderToSpine { get; set; }
		public Dictionary<int, int> AllLastDocPositions { get; set; }

    /// <summary>
    /// Returns an empty set when the field lookup throws or the field has no TermIds.
    /// </summary>
    public HashSet<int> GetTermsForField(int fieldId)
    {
			HashSet<int> rt;
			try
			{
				rt = this.GetFieldToTerm(fieldId).TermIds;
				
			}
			catch (Exception)  // field has no terms
			{
				rt = null;
			}
			if (rt == null)
				return new HashSet<int>(); // Nothing
			return rt;
    }

		/// <summary>
		/// Returns the union of every field's terms; null input returns null.
		/// </summary>
		public HashSet<int> GetTermsForField(HashSet<int> fieldIds)
		{
			if (fieldIds == null)
				return null;
			HashSet<int> rv = new HashSet<int>();
			foreach (var fieldId in fieldIds)
			{
				rv.UnionWith(this.GetTermsForField(fieldId));
			}
			return rv;
		}

		/// <summary>
		/// Clears the cached maps and arrays, then releases the connection. Members that use these
		/// maps cannot be called afterwards. SuppressFinalize stops the finalizer from running
		/// later.
		/// </summary>
		public void Dispose()
		{
			AllLastDocPositions?.Clear();
			AllLastDocPositions = null;
			everyDoc = new int[0];
			everyDoc = null;
			HeaderToSpine?.Clear();
			HeaderToSpine = null;
			rootHeaders?.Clear();
			rootHeaders = null;
			SpineToHeader?.Clear();
			SpineToHeader = null;

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Touches the connection only when disposing. Setting db to null makes repeat calls do
		/// nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && db != null)
			{
				if (db.IsInTransaction)
					db.Rollback();
				db.Dispose();
				db = null;
			}
		}
	}
}
