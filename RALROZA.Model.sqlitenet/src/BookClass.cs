/*
 * Opens the three encrypted SQLite databases behind one book version (content, the user's notes
 * and the title's community data) and wraps each connection in the model objects that read it.
 * Content must be loaded first, because the user content and community objects take the content
 * and meta content objects. Opening the user database goes through getUserConfig. It tries a
 * derived key, then a fixed legacy key, then the raw book key followed by a rekey, and finally
 * deletes the file and returns null so callers throw DatabaseCorruptedException. The dispose
 * methods raise Disposing and then close and release each object.
 */
using Model_sqlitenet;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.sqlitenet.Community;
using RALROZA.Model.sqlitenet.Content;
using RALROZA.Model.sqlitenet.MetaContent;
using RALROZA.Model.sqlitenet.MetaUserContent;
using RALROZA.Model.sqlitenet.UserContent;
using RALROZA.Search.Implementation;
using RALROZA.Search.Interfaces;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROZA.Model.sqlitenet
{
    /// <summary>
    /// The parameterless constructor and the Load methods fill only some properties, so a partly
    /// loaded book leaves the others null.
    /// </summary>
    public class BookClass : IBookClass
    {

        #region Constructors

        public BookClass()
        {
            this.UserAwareOfSyncFailure = false;
        }


        /// <summary>
        /// Constructor that opens and loads up SQLite databases for content based off words in db. Also sets the version searched beginning point in the code above.
        /// </summary>
        /// <param name="contentPath">File path to where we will manipulate the contents of the SQLite database for content.</param>
        /// <param name="userContentPath">File path to where we will manipulate the contents of the SQLite database for user content.</param>
        /// <param name="communityPath">File path to where we will manipulate the contents of the SQLite database for the title's community.</param>
        /// <param name="logManager">The program log file.</param>
        /// <param name="iebKey">The encryption key.</param>
        public BookClass(string contentPath, string userContentPath, string communityPath, ILogManager logManager,
            string iebKey, string communityKey,int versionId)
        {
            this.VersionId = versionId;

            //Content loading.
            SQLiteConnection contentSqLiteConnection = SqliteHelper.CreateConnection(contentPath, iebKey);

            // MetaContent and Content share one connection opened with the book key, and all meta
            // content is loaded.
            this.MetaContent = new MetaContent.MetaContent(contentSqLiteConnection, logManager, true);
            this.Content = new Content.Content(contentSqLiteConnection);

            //User content loading.
            SQLiteConnection userContentSqLiteConnection = getUserConfig(userContentPath, iebKey, logManager);
            
            // getUserConfig returns null only after it has deleted the user file. Throwing here
            // lets BookClassFactory.LoadBook reset the user's sync time and construct the book
            // again against the now missing file.
            if (userContentSqLiteConnection == null)
            {
                this.DisposeBook();
                throw new DatabaseCorruptedException("Could not load user content database.");
            }

            // MetaUserContent and UserContent share the user connection and need the Content and
            // MetaContent objects built above.
            this.MetaUserContent = new MetaUserContent.MetaUserContent(userContentSqLiteConnection, this.Content,
                logManager);
            this.UserContent = new UserContent.UserContent(userContentSqLiteConnection, this.MetaContent,
                this.MetaUserContent,this.Content, logManager);

            //Community loading.
            SQLiteConnection communitySqLiteConnection = null;
            try
            {
                communitySqLiteConnection = SqliteHelper.CreateConnection(communityPath, communityKey + "Community");
                // The community database uses communityKey with Community appended rather than the
                // book key. BookClassFactory passes the title GUID text as communityKey, so every
                // version of a title shares one community key.
                this.Community = new Community.Community(communitySqLiteConnection, this.MetaContent,this.Content, logManager);
            }
            catch
            {
                communitySqLiteConnection?.Close();
                communitySqLiteConnection?.Dispose();
                this.DisposeBook();
                throw;
            }

            // The search manager is loaded with this book last, after every database property has
            // been set.
            this.SearchResultsManager = new SearchResultsManager(logManager);
            this.SearchResultsManager.LoadBook(this);

            this.UserAwareOfSyncFailure = false;
        }
        #endregion
        /// <summary>
        /// Property for the version searched beginning point in code above.
        /// </summary>
        public int VersionId { get; set; }
        
        /// <summary>
        /// The title's content object. Maps to the db file specifically for content.
        /// </summary>
        public IContent Content { get; private set; }
        
        /// <summary>
        /// The title's meta for the community functions. Holds classes for comments, learning groups, reciprocity, and community items.
        /// </summary>
        public ICommunity Community { get; private set; }

        /// <summary>
        /// Property for the active search tuple. Holds a task and a cancellation token source.
        /// </summary>
        public Tuple<Task, CancellationTokenSource> ActiveSearch { get; set; }

        /// <summary>
        /// Method to clean the user databases and content databases. Sets null.
        /// </summary>
        public void DisposeUserContentOfBook()
        {
            // Handlers of Disposing run first, while the user, community and search objects are
            // still set. Content and MetaContent are left open, so the book can still be read.
            OnDisposing();

            // Dispose of unmanaged resources.
            if (this.UserContent != null)
            {
                this.UserContent.Close();
                this.UserContent.Dispose();
                this.UserContent = null;
            }

            if (this.MetaUserContent != null)
            {
                this.MetaUserContent.Close();
                this.MetaUserContent.Dispose();
                this.MetaUserContent = null;
            }

            if (this.Community != null)
            {
                this.Community.Close();
                this.Community.Dispose();
                this.Community = null;
            }

            // The search manager is only dropped, not closed or disposed.
            if (this.SearchResultsManager != null)
            {
                this.SearchResultsManager = null;
            }
        }
        /// <summary>
        /// Cleans the book environment and sets null to each field.
        /// </summary>
        public void DisposeBook()
        {
            // Unlike DisposeUserContentOfBook, this also releases content, but it leaves
            // SearchResultsManager set.
            OnDisposing();

            // Dispose of unmanaged resources.
            if (this.Content != null)
            {
                this.Content.Close();
                this.Content.Dispose();
                this.Content = null;
            }

            if (this.MetaContent != null)
            {
                this.MetaContent.Close();
                this.MetaContent.Dispose();
                this.MetaContent = null;
            }

            if (this.UserContent != null)
            {
                this.UserContent.Close();
                this.UserContent.Dispose();
                this.UserContent = null;
            }

            if (this.MetaUserContent != null)
            {
                this.MetaUserContent.Close();
                this.MetaUserContent.Dispose();
                this.MetaUserContent = null;
            }

            if (this.Community != null)
            {
                this.Community.Close();
                this.Community.Dispose();
                this.Community = null;
            }
        }

        /// <summary>
        /// Event created when the dispose method is called. Calling this method, checks for the event, if it is not null, the method invokes with OnDisposing().
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// Method to load the Title described in the paramenters.
        /// </summary>
        /// <param name="iebKey">The encryption key of the book.</param>
        /// <param name="contentPath">Filepath to the book.</param>
        /// <param name="logManager">Log file.</param>
        public void LoadContent(string iebKey, string contentPath, ILogManager logManager, int versionId)
        {
            // Sets only VersionId, MetaContent and Content, and builds no search manager. The
            // connection is opened with the book key, and all meta content is loaded.
            this.VersionId = versionId;

            SQLiteConnection sqLiteConnection = SqliteHelper.CreateConnection(contentPath, iebKey);

            this.MetaContent = new MetaContent.MetaContent(sqLiteConnection, logManager, true);
            this.Content = new Content.Content(sqLiteConnection);
        }
        public void LoadMetaContent(string iebKey, string contentPath, ILogManager logManager, bool loadAll = true)
        {
            // Loads meta content alone, optionally not all of it, and then builds the search
            // manager from this book. On a fresh BookClass, Content is still null when LoadBook
            // runs.
            SQLiteConnection sqLiteConnection = SqliteHelper.CreateConnection(contentPath, iebKey);

            this.MetaContent = new MetaContent.MetaContent(sqLiteConnection, logManager, loadAll);

            this.SearchResultsManager = new SearchResultsManager(logManager);
            this.SearchResultsManager.LoadBook(this);
        }
        public void LoadMetaUserContent(string iebKey, string userContentPath, ILogManager logManager)
        {
            // MetaUserContent receives this.Content as it stands, which is null on a fresh
            // BookClass. A null connection means the user file was deleted, and it becomes
            // DatabaseCorruptedException.
            SQLiteConnection sqLiteConnection = getUserConfig(userContentPath, iebKey, logManager);
            if(sqLiteConnection == null)
            {
                throw new DatabaseCorruptedException("Could not load user content database.");
            }

            this.MetaUserContent = new MetaUserContent.MetaUserContent(sqLiteConnection, this.Content, logManager);
        }
        public void LoadUserContent(string iebKey, string userContentPath, ILogManager logManager, string communityPath, string communityKey,
            IContent content, IMetaContent metaContent, int versionId)
        {
            // Takes Content and MetaContent from the caller instead of from this book, and stores
            // them on this book only after the community has loaded.
            SQLiteConnection userContentSqLiteConnection = getUserConfig(userContentPath, iebKey, logManager);

            if (userContentSqLiteConnection == null)
            {
                throw new DatabaseCorruptedException("Could not load user content database.");
            }

            this.VersionId = versionId;

            this.MetaUserContent = new MetaUserContent.MetaUserContent(userContentSqLiteConnection, content, logManager);
            this.UserContent = new UserContent.UserContent(userContentSqLiteConnection, metaContent,
                this.MetaUserContent, content, logManager);

            //Community loading.
            SQLiteConnection communitySqLiteConnection = SqliteHelper.CreateConnection(communityPath, communityKey + "Community");

            try
            {
                this.Community = new Community.Community(communitySqLiteConnection, metaContent, content, logManager);
            }
            catch (Exception ex)
            {
                // The failed connection is closed and disposed before File.Delete, because an open
                // handle to the file can make deleting it fail.
                communitySqLiteConnection.Close();
                communitySqLiteConnection.Dispose();
                
                logManager.Error("Could not load community.  Exception: " + ex.Message);
                // It's possible that the community database is corrupt.  Delete the file and try again.  If it still doesn't work,
                // we'll throw normally.
                try
                {
                    File.Delete(communityPath);
                }
                catch (Exception ex2)
                {
                    // A failed delete is only logged; the retry then reopens the same file with
                    // the same key.
                    logManager.Error("Could not delete community.  Exception: " + ex2.Message);
                }

                try
                {
                    communitySqLiteConnection = SqliteHelper.CreateConnection(communityPath, communityKey + "Community");
                    // A second failure releases the connections opened here and then reaches the caller.
                    this.Community = new Community.Community(communitySqLiteConnection, metaContent, content, logManager);
                }
                catch
                {
                    communitySqLiteConnection?.Close();
                    communitySqLiteConnection?.Dispose();
                    this.UserContent.Close();
                    this.UserContent.Dispose();
                    this.UserContent = null;
                    this.MetaUserContent.Close();
                    this.MetaUserContent.Dispose();
                    this.MetaUserContent = null;
                    throw;
                }
            }


            // Content and MetaContent are assigned before the search manager is loaded with this
            // book.
            this.Content = content;
            this.MetaContent = metaContent;

            this.SearchResultsManager = new SearchResultsManager(logManager);
            this.SearchResultsManager.LoadBook(this);
        }
        public IMetaContent MetaContent { get; private set; }
        public IMetaUserContent MetaUserContent { get; private set; }
        public ISearchResultsManager SearchResultsManager { get; set; }
        public bool UserAwareOfSyncFailure { get; set; }
        public IUserContent UserContent { get; private set; }

        /// <summary>
        /// Raises Disposing with this book as sender; when no handlers are attached, nothing
        /// happens.
        /// </summary>
        private void OnDisposing()
        {
            this.Disposing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the user content database at userContentPath and proves each key by reading the
        /// Annotation table info. It returns a live connection, or null after deleting the file.
        /// The order of attempts is: a key built from the file name, the book key and a fixed date
        /// text, reversed; then a fixed legacy key; then the plain book key, which on success is
        /// rekeyed to the derived key so later opens succeed on the first attempt.
        /// </summary>
        private SQLiteConnection getUserConfig(string userContentPath, string iebKey, ILogManager logManager)
        {
            SQLiteConnection userContentSqLiteConnection = null;
            try
            {
                // The file name without extension is part of the derived key, so renaming the file
                // changes the key.
                string localPath = Path.GetFileNameWithoutExtension(userContentPath);

                // The folder must exist before the connection opens the file at this path.
                if (!Directory.Exists(Path.GetDirectoryName(userContentPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(userContentPath));
                }

                // The date text comes from DateTime.ToString(), so the derived key depends on the
                // current culture's date format.
                var testDate = new DateTime(2020, 11, 23);
                // Try key first
                try
                {
                    // Reverse the key.
                    char[] charArray1 = (localPath + iebKey + testDate.ToString()).ToCharArray();
                    // Worked example: file name book, key k1 and date text D join to bookk1D. The
                    // stored key is the characters of D reversed, followed by 1kkoob.
                    Array.Reverse(charArray1);
                    string SQLKey = new string(charArray1);
                    userContentSqLiteConnection = SqliteHelper.CreateConnection(userContentPath, SQLKey);
                    // GetTableInfo reads the schema, so a wrong key raises SQLiteException here if
                    // it has not already done so.
                    userContentSqLiteConnection.GetTableInfo("Annotation");
                }
                catch (SQLite.SQLiteException)
                {
                    // Try the legacy key.  If that doesn't work we write off this book.
                    userContentSqLiteConnection?.Close();
                    userContentSqLiteConnection?.Dispose();
                    // The legacy key is a fixed string. If it also fails, the exception escapes to
                    // the outer catch.
                    userContentSqLiteConnection = SqliteHelper.CreateConnection(userContentPath, "System.Linq.Enumerable+<ReverseIterator>d__75`1[System.Char]");
                    userContentSqLiteConnection.GetTableInfo("Annotation");
                }

                return userContentSqLiteConnection;
            }
            catch (Exception ex)
            {
                // This shouldn't happen, so we log it cheerfully and move on.
                userContentSqLiteConnection?.Close();
                // Reached when both keys fail or any other step throws. The connection is released
                // first so the file can be reopened with the book key.
                userContentSqLiteConnection?.Dispose();
                logManager.Warn("", ex);
                logManager.Warn("New format not functional. Trying old and updating config.");
                try
                {
                    string localPath = Path.GetFileNameWithoutExtension(userContentPath);

                    if (!Directory.Exists(Path.GetDirectoryName(userContentPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(userContentPath));
                    }

                    var testDate = new DateTime(2020, 11, 23);
                    // Tries the plain book key. The derived key is rebuilt exactly as above, so
                    // the rekey below matches what the first attempt will use next time.
                    userContentSqLiteConnection = SqliteHelper.CreateConnection(userContentPath, iebKey);
                    // Reverse the key.
                    char[] charArray1 = (localPath + iebKey + testDate.ToString()).ToCharArray();
                    Array.Reverse(charArray1);
                    string SQLKey = new string(charArray1);
                    userContentSqLiteConnection.GetTableInfo("Annotation");
                    userContentSqLiteConnection.CreateCommand("PRAGMA rekey = '" + SQLKey.Replace("'", "''") + "';").ExecuteScalar<string>();
                    // The connection stays open under the new key and is returned to the caller.
                    return userContentSqLiteConnection;
                }
                catch (Exception ex2)
                {
                    logManager.Error("Failed reformat", ex2);
                    userContentSqLiteConnection?.Close();
                    userContentSqLiteConnection?.Dispose();

                    // The delete is retried for a few seconds (a closing connection may still hold the
                    // file); control then falls through to return null either way.
                    for (int attempt = 0; attempt < 50; attempt++)
                    {   // keep deleting till it works, real simple
                        try
                        {    // delete the file until it works
                            System.IO.File.Delete(userContentPath);
                            break;
                        }
                        catch (Exception)
                        {   
                            Thread.Sleep(100); 
                        }
                    }
                 }
            }
            // Null means the user file could not be opened and was deleted (or could not be); the
            // constructor and the Load methods turn it into DatabaseCorruptedException.
            return null;
        }
    }
}
