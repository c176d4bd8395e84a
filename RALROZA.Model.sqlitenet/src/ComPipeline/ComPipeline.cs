/*
 * Keeps a downloaded book's content in a local SQLite database through sqlite-net, and moves rows
 * in and out as serialized bytes keyed by table. Incoming rows arrive as ICorrelatedIds, which
 * carry a row id and one serialized payload per TableRef. The batch methods split a flags TableRef
 * into its single members and pass each row to SetRow, UpdateRow or DeleteRow inside one
 * transaction that is rolled back on any error. Headers follow a separate path: IntegrateHeaders
 * buffers them in headerDownload and StoreHeaders writes them once. GetTable goes the other way
 * and serializes stored rows back into the same per-id shape, while the remaining methods check
 * integrity, rebuild indexes, change the key or delete the file.
 */
using System;
using System.Data;
using System.IO;
using RALROZA.Model.sqlitenet.MetaContent;
using RALROZA.Utility;
using RALROZA.Model.Interfaces.ComPipeline;
using System.Collections.Generic;
using SQLite;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using System.Linq;
using RALROZA.Model.Interfaces.MetaContent;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace RALROZA.Model.sqlitenet.ComPipeline
{
    public sealed partial class ComPipeline : IComPipeLine, IDisposable
    {
        #region Class Properties
        /// <summary>
        /// The open connection that every method uses; EncryptDatabase replaces it, and Dispose
        /// sets it to null.
        /// </summary>
        SQLiteConnection db;
        ILogManager logger;
        /// <summary>
        /// Set on the first StoreHeaders call so that the buffered headers are counted and inserted
        /// only once per instance.
        /// </summary>
        bool stored;

        #endregion
        #region Class Methods

        /// <summary>
        /// Standard dispose pattern: the connection is released here, and the finalizer is
        /// suppressed because nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~ComPipeline()
        {
            // Called from the finalizer, this releases nothing and only runs the generation-0
            // collection at the end of Dispose(bool).
            Dispose(false);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (db != null)
                {
                    // An open transaction is rolled back first so that no partial batch from
                    // SetRows or UpdateRows is kept when the connection closes.
                    if (db.IsInTransaction)
                        db.Rollback();
                    db.Dispose();
                    db = null;
                }
                if (rowSerilizer != null)
                    rowSerilizer = null;
                if (this.headerDownload != null)
                {
                    this.headerDownload = null;
                }
                
            }

			GC.Collect(0);
        }
        /// <summary>
        /// Opens the connection, then builds the pipeline on it. If opening with the given encoding
        /// argument throws, the error is logged and a second attempt is made with an empty string.
        /// If the constructor then fails while creating tables, the connection is closed and the
        /// original exception is rethrown.
        /// </summary>
        public static ComPipeline MakeComPipeline(string filePath, string encoding, ILogManager logger)
        {
            SQLiteConnection con = null;

            try
            {
				con = SqliteHelper.CreateConnection(filePath, encoding);

			}
			catch (Exception ex)
			{
                logger.Error(ex);
				con = SqliteHelper.CreateConnection(filePath,string.Empty );

            }
            try
            {
                return new ComPipeline(con, logger);

            }
            catch (Exception exc)
            {
                con.Close();

                throw;
            }
        }

       

        #endregion

        /// <summary>
        /// SQLite's quick_check returns a single row reading "ok" when it finds no problems, and
        /// otherwise up to the given number of problem rows. ExecuteScalar reads only the first
        /// row, so any other first value gives false.
        /// </summary>
        public bool CheckDatabaseIntegrity()
        {
            string sql = "PRAGMA quick_check(1000);";
            var result = db.CreateCommand(sql).ExecuteScalar<string>();
            if (result == "ok")
                return true;
            return false;
        }

        /// <summary>
        /// Runs the header query with 0 as its format argument. Per the log message, this looks for
        /// root headers. An empty result is logged as fatal and reported as false, and any
        /// non-empty result gives true.
        /// </summary>
        public bool CheckDatabaseData()
        {
            string result = "ok";
            var rootList = db.Query<ExtendedHeader>(string.Format(MetaContent.MetaContent.ExtendedChildrenHeaderQuery, 0)).ToList();
            if (!rootList.Any())
            {
                logger.Fatal("NO Root Headers exist in the downloaded book. Possible corruption detected.");
                result = "notOk";
            }
            if (result == "ok")
                return true;
			return false;
        }

        #region Class ComPipeline
        /// <summary>
        /// Converts between model objects and the per-table byte payloads, both for incoming rows
        /// and for rows exported by GetTable.
        /// </summary>
        RowSerializer rowSerilizer = new RowSerializer();
        /// <summary>
        /// Formatted with a TableRef name as the table name, so it assumes that the SQL table
        /// carries the enum member's name and has an ID column.
        /// </summary>
        readonly string HasRowsCommand = "SELECT COUNT(ID) FROM {0};";
		/// <summary>
		/// Formatted with the numeric ResourceType value, and the inner join keeps only resources
		/// that have a ResourceMeta row with that _Type.
		/// </summary>
		readonly string GetResourceByTypeQuery = "SELECT Resource.Id,Resource.Value From Resource , ResourceMeta WHERE Resource.Id = ResourceMeta.Id AND ResourceMeta._Type = {0}";
        /// <summary>
        /// Headers buffered by id between IntegrateHeaders and StoreHeaders, so that child counts
        /// can be worked out before anything is written.
        /// </summary>
        Dictionary<int, Header> headerDownload = new Dictionary<int, Header>();

        /// <summary>
        /// Ensures that every model table exists as soon as the pipeline is built. sqlite-net's
        /// CreateTable creates a missing table and adds columns that are missing from an existing
        /// one, so this is repeatable on an existing file.
        /// </summary>
        public ComPipeline(SQLiteConnection db, ILogManager logger)
        {
            this.db = db;
            this.logger = logger;

            db.CreateTable<Document>();
            db.CreateTable<Term>();
            db.CreateTable<Field>();
            db.CreateTable<Resource>();
            db.CreateTable<BookMeta>();
            db.CreateTable<Header>();
            db.CreateTable<FieldRangeToDoc>();
            db.CreateTable<FieldToTerm>();
            db.CreateTable<TermToDoc>();
            db.CreateTable<TermToTitle>();
            db.CreateTable<AggTerm>();
            db.CreateTable<TitleDocIdRef>();
            db.CreateTable<TitleResource>();
            db.CreateTable<LastPositionForDoc>();
            db.CreateTable<ResourceMeta>();
            db.CreateTable<Spine>();
        }
		public bool TableHasRows(TableRef table)
        {
            // COUNT(ID) is compared with zero, so a table holding only rows with a NULL ID counts
            // as empty.
            return (db.CreateCommand(string.Format(HasRowsCommand, table == TableRef.PanFromDoc ? nameof(TitleDocIdRef) : table == TableRef.PanFromResource ? nameof(TitleResource) : table.ToString())).ExecuteScalar<int>() > 0);
        }
        public IEnumerable<IResource> GetResourcesByType(ResourceType resourceType)
        {
            // The enum is cast to int before formatting, so the query compares the stored integer
            // _Type. OfType only upcasts the Resource rows to the interface.
            return db.Query<Resource>(string.Format(GetResourceByTypeQuery, ((int)resourceType).ToString())).OfType<IResource>();
        }
        public IEnumerable<IResource> GetAboutResources(IEnumerable<int> ids)
        {
            // The ids are joined with commas into the IN list, so for example ids 3 and 7 give "in
            // (3,7)". The join with ResourceMeta drops resources that have no meta row.
            string qry = string.Format(@"SELECT Resource.Id,Resource.Value From Resource , ResourceMeta WHERE Resource.Id = ResourceMeta.Id AND Resource.Id in ("
                                + string.Join(",", ids) + ");");
			return db.Query<Resource>(qry);
		}
        /// <summary>
        /// Drops both older index names and the current ones before creating the two TermToDoc
        /// indexes again, so the method can run again after more rows are loaded without a "index
        /// already exists" error.
        /// </summary>
        public void IndexTerms()
        {
            var parms = new Object[] { };
          
            db.Execute("drop index if exists TermIndex", parms);
            db.Execute("drop index if exists Termindex2", parms);
            db.Execute("drop index if exists TermToDoc_TermId", parms);
            db.Execute("drop index if exists TermToDoc_HeadId", parms);
            db.Execute("create index TermToDoc_TermId on TermToDoc (TermId)", parms);
            db.Execute("create index TermToDoc_HeadId on TermtoDoc(HeadId)",parms);
			// Asks SQLite to release as much cache memory as it can from this connection once the
			// index builds are done.
			db.Execute("PRAGMA shrink_memory;");

		
		}

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s, and null becomes an empty string.
        /// </summary>
        static string EscapeSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        public void RekeyDatabse(string newKey, string oldKey)
        {
            if (String.IsNullOrWhiteSpace(newKey))
            {
                return;
            }
            Stopwatch totalwatch = new Stopwatch();
            totalwatch.Start();
            var key = db.ExecuteScalar<string>("PRAGMA key = '" + EscapeSqlLiteral(oldKey) + "';");
			key = db.ExecuteScalar<string>( "PRAGMA rekey = '" + EscapeSqlLiteral(newKey) + "';");
			if(key != "ok" && key != null)
			{
				throw new System.Exception("Rekey failed.");
			}
            logger.InfoFormat("DOING THE REKEY TOOK A TOTAL OF {0} ms; result = {1}",
                    totalwatch.ElapsedMilliseconds, key);
        }
		/// <summary>
		/// Opens a fresh connection on oldDBPath and makes it this instance's connection, so every
		/// later call works against it. It then attaches newDBPath with the given key and uses
		/// sqlcipher_export to copy the schema and data of the main database into the attached one.
		/// The Spine table is created first, so the copy includes at least that table.
		/// </summary>
		public void EncryptDatabase(string oldDBPath, string newDBPath, string newDBKey)
		{
			
			Stopwatch totalwatch = new Stopwatch();
			var newdb = SqliteHelper.CreateConnection(oldDBPath, "");
			this.db?.Close();
			this.db = newdb;
			db.CreateTable<Spine>();

			totalwatch.Start();
			db.CreateCommand( "ATTACH DATABASE '"+EscapeSqlLiteral(newDBPath)+"' AS encryptod KEY '"+EscapeSqlLiteral(newDBKey) + "';").ExecuteScalar<string>();
            db.CreateCommand("SELECT sqlcipher_export('encryptod');").ExecuteScalar<string>();

			db.CreateCommand("DETACH DATABASE encryptod;)").ExecuteScalar<string>();
			logger.InfoFormat("DOING THE ENCRYPT TOOK A TOTAL OF {0} ms",
					totalwatch.ElapsedMilliseconds);
		}


		public void DeleteDatabase()
        {
            // The path is read before Close because the connection cannot be queried once it is
            // closed, and closing releases the file so that the delete can run.
            var dbPath = db.DatabasePath;
            if (db.IsInTransaction)
                db.Rollback();
            db.Close();
            if (File.Exists(dbPath))
            {
                File.Delete(dbPath);
            }
            logger.Info("Com pipeline reporting database deletion");
        }

        /// <summary>
        /// Deserializes the Header payload of each row and gives it the row's id. Rows that
        /// deserialize to null are skipped. Dictionary.Add throws if the same id arrives twice,
        /// including across separate calls before StoreHeaders.
        /// </summary>
        public void IntegrateHeaders(IEnumerable<ICorrelatedIds> rowData)
        {
            foreach(var row in rowData)
            {
                var header = (Header)rowSerilizer.Deserialize(TableRef.Header, row[TableRef.Header]);
                if (header != null)
                {
                    header.Id = row.Id;
                    headerDownload.Add(header.Id, header);
                }
            }
        }
        
        public void StoreHeaders()
        {
            // Any later call returns at once, because stored is set before the counting and the
            // insert run.
            if (stored)
                return;
            stored = true;
            // Each header with a non-blank Value and a non-zero Parent adds one to its parent's
            // ChildCount. For example, headers 2 and 3 with Parent 1 raise header 1's count by 2.
            // The parent must also be in the buffer, or the indexer throws.
            foreach (var head in headerDownload.Values.Where(X => !string.IsNullOrWhiteSpace(X.Value) && X.Parent != 0))
            {
                headerDownload[head.Parent].ChildCount++;
            }
			// All headers, roots and children alike, go in one InsertAll that runs in its own
			// transaction.
			db.InsertAll(headerDownload.Values,true);
            
        }
        /// <summary>
        /// Upsert: for each single table flag in table, and each row, GetRow decides whether the
        /// row is updated or inserted. Non-zero positive ids from either path are collected. The
        /// whole batch is one transaction, so any exception rolls back every table touched and is
        /// rethrown.
        /// </summary>
        public HashSet<int> SetConflictedRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas)
        {
			HashSet<int> results = new HashSet<int>();
			try
            {
               db.BeginTransaction();
                // Splits a combined flags value into the enum members that it contains. For
                // example, Resource | ResourceMeta visits Resource and then ResourceMeta in enum
                // order.
                foreach (var term in ((TableRef[])Enum.GetValues(typeof(TableRef))).Distinct().Where(X => X != TableRef.NONE && table.HasFlag(X)))
                {
                    foreach (var row in rowDatas)
                    {
                        int result;
                        if (this.GetRow(term, row.Id) != null)
                        {
                            result = this.UpdateRow(term, row);

                        }
                        else
                        {
                            result = this.SetRow(term, row);
                        }
                        if (result > 0)
                            results.Add(result);
                    }
                }

                db.Commit();

               
            }
			catch (System.Exception exc)
			{
                db.Rollback();
                throw;
			}
			return results;

		}
        /// <summary>
        /// Writes each string key with its int value as a row id into TitleDocIdRef or
        /// TitleResource. InsertAll with true wraps the rows in its own transaction. Any other tab
        /// inserts nothing but still logs success.
        /// </summary>
        public void SetPanRows(TableRef tab, IDictionary<string, int> docIds)
        {
            if (tab == TableRef.PanFromDoc)
            {
               
                db.InsertAll(docIds.Select(i => new TitleDocIdRef { Id = i.Value, Value = i.Key }),
                    true);
            }
            if(tab == TableRef.PanFromResource)
            {
                db.InsertAll(docIds.Select(i => new TitleResource { Id = i.Value, Value = i.Key }), true);
            }
            logger.InfoFormat("Pan rows set successfully for table {0}", tab);
        }
        /// <summary>
        /// Inserts every row for each flag in table inside one transaction, and any error rolls
        /// everything back and is rethrown. Documents take the batch path, so their ids are not
        /// added to the returned set. Every other table adds each positive id that SetRow returns.
        /// </summary>
        public HashSet<int> SetRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas)
        {
            HashSet<int> results = new HashSet<int>();
            try
            {
               
                db.BeginTransaction();
                foreach (var term in ((TableRef[])Enum.GetValues(typeof(TableRef))).Distinct().Where(X => X != TableRef.NONE && table.HasFlag(X)))
                {
                    if (term == TableRef.Document)
                    {
                        BasicBatchInsertions<Document>(term, rowDatas);
                        continue;
                    }

                        foreach (var row in rowDatas)
                        {
                            var result = this.SetRow(term, row);
                            if (result > 0)
                                results.Add(result);
                        }
                    
                }

                db.Commit();

               
            }
            catch (System.Exception exc)
            {
                db.Rollback();
                throw;
            }

            return results;
        }
        /// <summary>
        /// Same transaction and flag handling as SetRows, but every row goes through UpdateRow, so
        /// rows that are not yet stored are not inserted here.
        /// </summary>
        public HashSet<int> UpdateRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas)
        {
            
            HashSet<int> results = new HashSet<int>();
            try
            {
                db.BeginTransaction();
                foreach (var term in ((TableRef[])Enum.GetValues(typeof(TableRef))).Distinct().Where(X => X != TableRef.NONE && table.HasFlag(X)))
                {
                    foreach (var row in rowDatas)
                    {
                        var result = this.UpdateRow(term, row);
                        if (result > 0)
                            results.Add(result);

                    }
                     
                }

                db.Commit();

               
            }
			catch (Exception exc)
			{
                db.Rollback();
                throw;
			}
			return results;
        }

        /// <summary>
        /// Each instruction may name several tables in its TableId flags, and a delete runs for
        /// each of them. The return value is the number of instructions, not the number of rows
        /// removed. The sequence is enumerated twice, once in the loop and once for the count.
        /// </summary>
        public int DeleteRows(IEnumerable<IUpdateInstruction> rowDatas)
        {
            
            try
            {
                db.BeginTransaction();


                foreach(var row in rowDatas)
                    {
                   
                    foreach (var term in ((TableRef[])Enum.GetValues(typeof(TableRef))).Distinct().Where(X => X != TableRef.NONE && row.TableId.HasFlag(X)))
                        {
                           
                            this.DeleteRow(term, row);
                    }
                }
                db.Commit();


            }
            catch (Exception exc)
            {
                db.Rollback();
                throw;
            }
            return rowDatas.Count();
        }

        /// <summary>
        /// Plain tables are replaced whole through BasicUpdate. The Meta types have no table of
        /// their own: their payload is a list of link rows, so an update deletes the existing links
        /// for the id and inserts the new ones. Any failure in those cases is rethrown as
        /// InvalidCastException with the cause as the inner exception.
        /// </summary>
        public int UpdateRow(TableRef table, ICorrelatedIds rowData)
        {
            switch (table)
            {
                case TableRef.AggTerm:
                    return this.BasicUpdate<AggTerm>(table, rowData);
                case TableRef.BookMeta:
                    return this.BasicUpdate<BookMeta>(table, rowData);
                case TableRef.Document:
                    return this.BasicUpdate<Document>(table, rowData);
                case TableRef.Field:
                    return this.BasicUpdate<Field>(table, rowData);
				case TableRef.FieldToTerm:
					return this.BasicUpdate<FieldToTerm>(table, rowData);
				case TableRef.Header:
                    return this.BasicUpdate<Header>(table, rowData);
				case TableRef.Resource:
					return this.BasicUpdate<Resource>(table, rowData);
				case TableRef.ResourceMeta:
					return this.BasicUpdate<ResourceMeta>(table, rowData);
				case TableRef.Term:
                    return this.BasicUpdate<Term>(table, rowData);
                case TableRef.FieldRangeToDoc:
                    return this.BasicUpdate<FieldRangeToDoc>(table, rowData);
                case TableRef.Spine:
                    return this.BasicUpdate<Spine>(table, rowData);
                case TableRef.MetaDocument:
                    try
                    {
                        var md = rowSerilizer.Deserialize(table, rowData[table]) as MetaDocument;
                        md.Id = rowData.Id;
                        // Old term links are removed even when the new payload carries none, so a
                        // MetaDocument without _TermToDocs ends up with no TermToDoc rows.
                        db.Execute("Delete From TermToDoc Where HeadId = ?", rowData.Id);
                        // Inside an open transaction the links are inserted one at a time.
                        // Otherwise InsertAll with true wraps them in a transaction of its own.
                        if (db.IsInTransaction && md._TermToDocs != null)
                        {
                            foreach (var blah in md._TermToDocs)
                            {
                                db.Insert(blah);
                            }
                        }
                        else if (md._TermToDocs != null)
                            db.InsertAll(md._TermToDocs, true);
                        db.Execute("Delete From FieldRangeToDoc Where DocId = ?", rowData.Id);
                        if (db.IsInTransaction && md._Fields != null)
                        {
                            foreach (var blah in md._Fields)
                            {
                                db.Insert(blah);
                            }
                        }
                        else if (md._Fields != null)
                            db.InsertAll(md._Fields, true);

                        return md.Id;
                    }
                    catch (System.Exception exc)
                    {
                        throw new System.InvalidCastException("ComPipeline.UpdateRow: param TableRef table == " + TableRef.MetaDocument.ToString() + "; rowData does not match", exc);
                    }
                case TableRef.MetaTitle:
                    try
                    {
                        var mt = rowSerilizer.Deserialize(table, rowData[table]) as MetaTitle;
                        mt.Id = rowData.Id;
                        // With no term list the old TermToTitle rows are kept as they are, and
                        // nothing is deleted.
                        if (mt._TermToTitles == null)
                        {
                            return mt.Id;
                        }
                        db.Execute("Delete From TermToTitle Where HeadId = ?", rowData.Id);
                        if (db.IsInTransaction)
                        {
                            foreach (var blah in mt._TermToTitles)
                            {
                                db.Insert(blah);
                            }
                        }
                        else
                            db.InsertAll(mt._TermToTitles, true);
                        return mt.Id;
                    }
                    catch (System.Exception exc)
                    {
                        throw new System.InvalidCastException("ComPipeline.UpdateRow: param TableRef table == " + TableRef.MetaTitle.ToString() + "; rowData does not match", exc);
                    }
                    
                 
                default:
                    throw new ArgumentException(string.Format("ComPipeline.UpdateRow: param TableRef table == {0}; not a reconized value", table), "table");
            }
            
        }

        /// <summary>
        /// Plain tables delete by primary key and return sqlite-net's count of deleted rows. The
        /// Meta types delete their link rows by head id and always report 1, whatever the number of
        /// rows removed.
        /// </summary>
        public int DeleteRow(TableRef table, IUpdateInstruction rowData)
        {
            switch (table)
            {
                case TableRef.AggTerm:
                    return db.Delete<AggTerm>(rowData.rowTargetId);
                case TableRef.BookMeta:
                    return db.Delete<BookMeta>(rowData.rowTargetId);
                case TableRef.Document:
                        return db.Delete<Document>(rowData.rowTargetId);
                case TableRef.Field:
                    return db.Delete<Field>(rowData.rowTargetId);
                case TableRef.FieldToTerm:
                    return db.Delete<FieldToTerm>(rowData.rowTargetId);
                case TableRef.Header:
                    return db.Delete<Header>(rowData.rowTargetId);
                case TableRef.Resource:
                    return db.Delete<Resource>(rowData.rowTargetId);
                case TableRef.ResourceMeta:
                    return db.Delete<ResourceMeta>(rowData.rowTargetId);
                case TableRef.Term:
                    return db.Delete<Term>(rowData.rowTargetId);
                case TableRef.FieldRangeToDoc:
                    return db.Delete<FieldRangeToDoc>(rowData.rowTargetId);
                case TableRef.Spine:
                    return db.Delete<Spine>(rowData.rowTargetId);
                case TableRef.MetaDocument:
                    //Deleting a meta document will delete the dependant Term associations and field range entries too
                        db.Execute("Delete From TermToDoc Where HeadId = ?", rowData.rowTargetId);
                        db.Execute("Delete From FieldRangeToDoc Where DocId = ?", rowData.rowTargetId);
                    return 1;
                case TableRef.MetaTitle:
                    db.Execute("Delete From TermToTitle Where HeadId = ?", rowData.rowTargetId);
                    return 1;
                    
                    
                default:
                    throw new ArgumentException(string.Format("ComPipeline.DeleteRow: param TableRef table == {0}; not a reconized value", table), "table");
            }
        }

        /// <summary>
        /// Plain tables go through BasicInsertion. The Meta types are written as link rows, and the
        /// deserialized object is disposed by the using block afterwards. Deserialization or insert
        /// failures in those cases are rethrown as InvalidCastException with the cause as the inner
        /// exception.
        /// </summary>
        public int SetRow(TableRef table, ICorrelatedIds rowData)
        {
            switch (table)
            {
                case TableRef.AggTerm:
                    return this.BasicInsertion<AggTerm>(table, rowData);
                case TableRef.BookMeta:
                    return this.BasicInsertion<BookMeta>(table, rowData);
                case TableRef.Document:
                    return this.BasicInsertion<Document>(table, rowData);
                case TableRef.Field:
                    return this.BasicInsertion<Field>(table, rowData);
				case TableRef.FieldToTerm:
					return this.BasicInsertion<FieldToTerm>(table, rowData);
				case TableRef.Header:
                    return this.BasicInsertion<Header>(table, rowData);
				case TableRef.Resource:
					return this.BasicInsertion<Resource>(table, rowData);
                case TableRef.ResourceMeta:
                    return this.BasicInsertion<ResourceMeta>(table, rowData);
                case TableRef.Term:
                    return this.BasicInsertion<Term>(table, rowData);
                case TableRef.FieldRangeToDoc:
                    return this.BasicInsertion<FieldRangeToDoc>(table, rowData);
                case TableRef.Spine:
                    return this.BasicInsertion<Spine>(table, rowData);
                case TableRef.MetaDocument:
                    try
                    {
                        using (var md = rowSerilizer.Deserialize(table, rowData[table]) as MetaDocument)
                        {
                           
							md.Id = rowData.Id;
							// Records the number of terms in the document as its last position,
							// which is the same figure ClearLastPositions computes from the stored
							// TermToDoc rows.
							db.Insert(new LastPositionForDoc(md.Id, md._TermToDocs?.Count ?? 0));
							if (db.IsInTransaction && md._TermToDocs != null)
							{
								foreach (var blah in md._TermToDocs)
								{
									db.Insert(blah);

								}
							}
							else if (md._TermToDocs != null)
								db.InsertAll(md._TermToDocs, true);

							if (db.IsInTransaction && md._Fields != null)
							{
								foreach (var blah in md._Fields)
								{
									this.db.Insert(blah);
								}
							}
							else if (md._Fields != null)
								db.InsertAll(md._Fields, true);
							
							return md.Id;
						}
                    }
                    catch (System.Exception exc)
                    {
                        throw new System.InvalidCastException("ComPipeline.SetRow: param TableRef table == " + TableRef.MetaDocument.ToString() + "; rowData does not match", exc);
                    }
               
                case TableRef.MetaTitle:
                    try
                    {
                        using (var md = rowSerilizer.Deserialize(table, rowData[table]) as MetaTitle)
                        {
                            md.Id = rowData.Id;
                            // A title without terms writes nothing and still returns its id.
                            if (md._TermToTitles == null)
                            {
                                return md.Id;
                            }
                            if (db.IsInTransaction)
                            {
                                foreach (var blah in md._TermToTitles)
                                {
                                    db.Insert(blah);
                                }
                            }
                            else
                                db.InsertAll(md._TermToTitles, true);
                            return md.Id;
                        }
                    }
                    catch (System.Exception exc)
                    {
                        throw new System.InvalidCastException("ComPipeline.SetRow: param TableRef table == " + TableRef.MetaTitle.ToString() + "; rowData does not match", exc);
                    }
                  
                default:
                    throw new ArgumentException(string.Format("ComPipeline.SetRow: param TableRef table == {0}; not a reconized value", table), "table");
            }
            
        }
        /// <summary>
        /// Collects all rows before a single InsertAll that runs in its own transaction. A row that
        /// fails to deserialize is logged and skipped, so one bad payload does not stop the others.
        /// A null model is dropped silently.
        /// </summary>
        void BasicBatchInsertions<T>(TableRef table, IEnumerable<ICorrelatedIds> rowData) where T : IBasicModel, new()
        {
            var list = new List<T>();
            foreach (var row in rowData)
            {
                try
                {
                    var base64 = row[table];
                    var model = (T)rowSerilizer.Deserialize(table, base64);
                    if (model != null)
                    {
                        model.Id = row.Id;
                        list.Add(model);
                    }
                    
                }
                catch (Exception exc)
                {
                    logger.Error($"Could not deserialize row from table ${table}.  Exception: ${exc.Message}");
                }
            }
            db.InsertAll(list, true);
        }

        /// <summary>
        /// Inserts one row: the payload's own id is overwritten by the row id, which is returned.
        /// Failures come back as InvalidCastException with the cause nested inside, as in BasicUpdate.
        /// </summary>
        int BasicInsertion<T>(TableRef table, ICorrelatedIds rowData) where T : IBasicModel, new()
        {
            T result;
            try
            {
                result = (T)rowSerilizer.Deserialize(table, rowData[table]);
            }
            catch (Exception exc)
            {
                throw new InvalidCastException("ComPipeline.BasicInsertion: " + typeof(T).FullName + "; unable to deserialize row data id " + rowData.Id.ToString(), exc);
            }
            if (result == null)
                throw new InvalidCastException("ComPipeline.BasicInsertion: " + typeof(T).FullName + "; unable to deserialize row data id " + rowData.Id.ToString());
            try
            {
                result.Id = rowData.Id;
                this.db.Insert(result);
                return result.Id;
            }
            catch (Exception exc)
            {
                throw new InvalidCastException("ComPipeline.BasicInsertion: " + typeof(T).FullName + "; unable to insert record id " + result.Id.ToString(), exc);
            }
        }

        /// <summary>
        /// The payload's own id is overwritten by the row id, and the update runs only when that id
        /// is positive, but the id is returned either way. The outer catch also catches the two
        /// inner throws, so callers always receive the "unknown exception" message with the more
        /// specific exception nested inside.
        /// </summary>
        int BasicUpdate<T>(TableRef table, ICorrelatedIds rowData) where T : IBasicModel, new()
        {
            try
            {
                var result = (T)rowSerilizer.Deserialize(table, rowData[table]);
                if (result != null)
                {
                    try
                    {
                        result.Id = rowData.Id;

						if (result.Id > 0)
						{
							this.db.Update(result);
						}

						return result.Id;
                    }
                    catch (Exception exc)
                    {

                        throw new InvalidCastException("ComPipeline.BasicUpdate: " + typeof(T).FullName + "; unable to update record id " + result.Id.ToString(), exc);
                    }
                }
                throw new InvalidCastException("ComPipeline.BasicUpdate: " + typeof(T).FullName + "; unable to deserialize row data id " + rowData.Id.ToString());
            }
            catch (Exception exc)
            {
               
                throw new InvalidCastException("ComPipeline.BasicUpdate: " + typeof(T).FullName + "; unknown exception for row data id " + rowData.Id.ToString(), exc);
            }
           

        }
        /// <summary>
        /// Rebuilds LastPositionForDoc from scratch: drop, create, then one row per Document with
        /// its TermToDoc count. The LEFT JOIN keeps documents that have no terms, with 0. For
        /// example, document 5 with three TermToDoc rows gets LastPosition 3.
        /// </summary>
        public void ClearLastPositions()
        {
            db.DropTable<LastPositionForDoc>();
            db.CreateTable<LastPositionForDoc>();
            db.Execute(@"INSERT INTO LastPositionForDoc (HeadId, LastPosition) 
                        SELECT Document.Id, COUNT(TermToDoc.Id) FROM Document LEFT JOIN TermToDoc ON TermToDoc.HeadId = Document.Id GROUP BY Document.Id" );

        }

        /// <summary>
        /// Plain tables use Find, which returns null for a missing id. The Meta types are rebuilt
        /// from their link rows, with term ids ordered by Position, and give null when no link row
        /// exists.
        /// </summary>
        public IModel GetRow(TableRef table, int rowId)
        {
            switch (table)
            {
                case TableRef.AggTerm:
                    return db.Find<AggTerm>(rowId);
                case TableRef.BookMeta:
                    return db.Find<BookMeta>(rowId);
                case TableRef.Document:
                    return db.Find<Document>(rowId);
                case TableRef.Field:
                    return db.Find<Field>(rowId);
				case TableRef.FieldToTerm:
					return db.Find<FieldToTerm>(rowId);
				case TableRef.Header:
                    return db.Find<Header>(rowId);
				case TableRef.Resource:
					return db.Find<Resource>(rowId);
				case TableRef.Term:
                    return db.Find<Term>(rowId);
				case TableRef.ResourceMeta:
					return db.Find<ResourceMeta>(rowId);
				case TableRef.FieldRangeToDoc:
                    return db.Find<FieldRangeToDoc>(rowId);
                case TableRef.TitleDocIdRef:
                    return db.Find<TitleDocIdRef>(rowId);
                case TableRef.Spine:
                    return db.Find<Spine>(rowId);
                case TableRef.MetaTitle:
                    var ids = db.Table<TermToTitle>().Where(x => x.HeadId == rowId).OrderBy(x=>x.Position).Select(x=>x.TermId).ToArray();
                    if (ids.Count() == 0)
                        return null;
                    return new MetaTitle(rowId, ids);
                case TableRef.MetaDocument:
                    var indexArray = db.Table<TermToDoc>().Where(x => x.HeadId == rowId).OrderBy(x => x.Position).Select(x=>x.TermId).ToArray();
                    if (indexArray.Count() == 0)
                        return null;
                   
                    var md = new MetaDocument(rowId, indexArray);
                    // Fields is assigned a LINQ query over the table, so FieldRangeToDoc rows are
                    // read when it is enumerated, not when GetRow returns.
                    md.Fields = (db.Table<FieldRangeToDoc>().Where(X => X.DocId == rowId).OfType<ICommonFieldRangeToDoc>());
           
                    return md;
                default:
                    throw new ArgumentException(string.Format("ComPipeline.GetRow: param TableRef table == {0}; not a reconized value", table));
            }
        }
        /// <summary>
        /// TableRef values without a case, including combined flags, fall through and clear
        /// nothing, without any error.
        /// </summary>
        public void ClearTable(TableRef table)
        {
            switch (table)
            {
                case TableRef.AggTerm:
                    this.ClearTable<AggTerm>();
                    break;
                case TableRef.BookMeta:
                    this.ClearTable<BookMeta>();
                    break;
                case TableRef.Document:
                    this.ClearTable<Document>();
                    break;
                case TableRef.Field:
                    this.ClearTable<Field>();
                    break;
				case TableRef.FieldToTerm:
					this.ClearTable<FieldToTerm>();
					break;
				case TableRef.Header:
                    this.ClearTable<Header>();
                    break;
				case TableRef.Resource:
					this.ClearTable<Resource>();
					break;
				case TableRef.ResourceMeta:
					this.ClearTable<ResourceMeta>();
					break;
				case TableRef.Spine:
                    this.ClearTable<Spine>();
                    break;
                case TableRef.Term:
                    this.ClearTable<Term>();
                    break;
                case TableRef.MetaDocument:
                    this.ClearTable<MetaDocument>();
                    break;
                case TableRef.MetaTitle:
                    this.ClearTable<MetaTitle>();
                    break;

            }
        }
        /// <summary>
        /// Clears a table by dropping and recreating it, which also removes its indexes. The Meta
        /// types map to their link tables instead of a table of their own. Any failure is reported
        /// as TypeAccessException carrying only the type name, with the original exception not
        /// attached.
        /// </summary>
        public void ClearTable<T>() where T : IBasicModel, new()
        {
           
            try
            {
                if (typeof(T) == typeof(MetaDocument))
                {
                    db.DropTable<TermToDoc>();
                    db.CreateTable<TermToDoc>();

                    db.DropTable<FieldRangeToDoc>();
                    db.CreateTable<FieldRangeToDoc>();

                }
                else if (typeof(T) == typeof(MetaTitle))
                {
					db.DropTable<TermToTitle>();
					db.CreateTable<TermToTitle>();
                }
                else
                {
					db.DropTable<T>();
					db.CreateTable<T>();
				}

            }
            catch (Exception exc)
            {
           
                throw new TypeAccessException(string.Format("ComPipeline.ClearTable:table {0} not a valid table type, cannot clear table",
                    typeof(T).FullName));
            }
        }


        /// <summary>
        /// Exports a table as a map from row id to a list of (TableRef, serialized bytes) pairs.
        /// These pairs have the same shape as incoming rows, and composite cases add several pairs
        /// under one id. Dictionary.Add throws if the same id appears twice. Link-only tables
        /// return an empty map, and values without a case throw ArgumentException.
        /// </summary>
        public Dictionary<int, IList<KeyValuePair<TableRef, byte[]>>> GetTable(TableRef table)
        {
            Dictionary<int, IList<KeyValuePair<TableRef, byte[]>>> result = new Dictionary<int, IList<KeyValuePair<TableRef, byte[]>>>();
            switch (table)
            {
				case TableRef.AggTerm:
					foreach (AggTerm term in db.Table<AggTerm>())
					{
						result.Add(term.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[term.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.AggTerm, rowSerilizer.Serialize(TableRef.AggTerm, term)));
					}
					break;
				case TableRef.BookMeta:
                    foreach (var bm in db.Table<BookMeta>())
					{
						result.Add(bm.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[bm.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.BookMeta, rowSerilizer.Serialize(TableRef.BookMeta, bm)));
					}
                    break;
                case TableRef.Document:
                    foreach(var doc in db.Table<Document>())
                    {
                        result.Add(doc.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[doc.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Document, rowSerilizer.Serialize(TableRef.Document, doc)));
                    }
                    break;
				case TableRef.Field:
					foreach (Field field in db.Table<Field>())
					{
						result.Add(field.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[field.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Field, rowSerilizer.Serialize(TableRef.Field, field)));
					}
					break;
				case TableRef.FieldToTerm:
					foreach (FieldToTerm term in db.Table<FieldToTerm>())
					{
						result.Add(term.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[term.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.FieldToTerm, rowSerilizer.Serialize(TableRef.FieldToTerm, term)));
					}
					break;
                case TableRef.Header:
                    foreach(var header in db.Table<Header>())
                    {
                        result.Add(header.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[header.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Header, rowSerilizer.Serialize(TableRef.Header, header)));
                       
                    }
                    break;
                // Produces Header, Document and MetaDocument payloads for every header. db.Get
                // throws if a header has no Document row with the same id.
                case TableRef.FullDocumentBuild:
                    foreach (var row in db.Table<Header>())
                    {
                        MetaDocument md = new MetaDocument(row.Id, db.Table<TermToDoc>().Where(x => x.HeadId == row.Id).OrderBy(x=>x.Position).Select(x=>x.TermId).ToArray())
                        {
                            Fields = db.Table<FieldRangeToDoc>().Where(X => X.DocId == row.Id).OfType<ICommonFieldRangeToDoc>()
                        };

                        result.Add(row.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[row.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Header, rowSerilizer.Serialize(TableRef.Header, row)));
                        result[row.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Document, rowSerilizer.Serialize(TableRef.Document, db.Get<Document>(row.Id))));
                        result[row.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.MetaDocument, rowSerilizer.Serialize(TableRef.MetaDocument, md)));
                        
                    }
                    break;
				case TableRef.Term:
					foreach (Term term in db.Table<Term>())
					{
						result.Add(term.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[term.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Term, rowSerilizer.Serialize(TableRef.Term, term)));
					}
					break;
                case TableRef.FieldRangeToDoc:
                    foreach (var fr in db.Table<FieldRangeToDoc>())
                    {
                        result.Add(fr.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[fr.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.FieldRangeToDoc, rowSerilizer.Serialize(TableRef.FieldRangeToDoc, fr)));
                    }
                    break;
                case TableRef.Resource:
                    foreach (var res in db.Table<Resource>())
                    {
                        result.Add(res.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[res.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Resource, rowSerilizer.Serialize(TableRef.Resource, res)));
                    }
                    break;
                case TableRef.Resource | TableRef.ResourceMeta:
					foreach (var res in db.Table<Resource>())
					{
						result.Add(res.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[res.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Resource, rowSerilizer.Serialize(TableRef.Resource, res)));
                        // Each resource is paired with its meta row, and Get throws if a resource
                        // has no ResourceMeta row.
                        result[res.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.ResourceMeta, rowSerilizer.Serialize(TableRef.ResourceMeta, db.Get<ResourceMeta>(res.Id))));
                    }
					break;
                case TableRef.Spine:
                    foreach (var row in db.Table<Spine>())
                    {
                        result.Add(row.Id, new List<KeyValuePair<TableRef, byte[]>>());
                        result[row.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.Spine, rowSerilizer.Serialize(TableRef.Spine, row)));
                    }
                    break;
                case TableRef.MetaTitle:
                    // Title ids come only from TermToTitle, so titles without term links are not
                    // exported.
                    var ids = db.Table<TermToTitle>().Select(x => x.HeadId).Distinct().ToList();
                    foreach (var id in ids)
                    {
                        var title = new MetaTitle(id, db.Table<TermToTitle>().Where(x => x.HeadId == id).OrderBy(x => x.Position).Select(x => x.TermId).ToArray());

                        result.Add(id, new List<KeyValuePair<TableRef, byte[]>>());
						result[id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.MetaTitle, rowSerilizer.Serialize(TableRef.MetaTitle, title)));
					}
                    break;
                case TableRef.MetaDocument:
					// Iterates headers rather than TermToDoc, so a header with no term links is
					// still exported, with an empty term array.
					foreach (var row in db.Table<Header>())
					{
						MetaDocument md = new MetaDocument(row.Id,
                            db.Table<TermToDoc>().Where(x => x.HeadId == row.Id).OrderBy(x => x.Position).Select(x => x.TermId).ToArray())
						{
							Fields = db.Table<FieldRangeToDoc>().Where(X => X.DocId == row.Id).OfType<ICommonFieldRangeToDoc>()
						};

						result.Add(row.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[row.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.MetaDocument, rowSerilizer.Serialize(TableRef.MetaDocument, md)));
						
					}
					break;
				case TableRef.ResourceMeta:
					foreach (ResourceMeta rm in db.Table<ResourceMeta>())
					{
						result.Add(rm.Id, new List<KeyValuePair<TableRef, byte[]>>());
						result[rm.Id].Add(new KeyValuePair<TableRef, byte[]>(TableRef.ResourceMeta, rowSerilizer.Serialize(TableRef.ResourceMeta, rm)));
					}
					break;
                case TableRef.TermToDoc:
                case TableRef.TitleDocIdRef:
                case TableRef.TermToTitle:
                case TableRef.PanFromDoc:
                case TableRef.PanFromResource:
                case TableRef.LastPositionForDoc:
                case TableRef.SearchTerm:
                case TableRef.AboutResource:
                    break;
				default:
                    throw new ArgumentException(string.Format("ComPipeline.GetTable: param TableRef table == {0}; not a reconized value", table));
            }
            return result;
        }
        #endregion


	}
}
