/*
 * Builds BookClass objects for a book version, deriving the content, user and community file paths
 * from the title and version GUIDs and the signed-in user's id. When a user-content load hits
 * DatabaseCorruptedException, the error is logged, the user's sync time for that version is reset
 * through the configuration, and the load is tried once more. By then the damaged user file has
 * been deleted, so the second attempt meets a missing file or throws to the caller. Methods that
 * take an existing book add to it instead of creating a new one.
 */
using Model_sqlitenet;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.sqlitenet;
using RALROZA.Model.sqlitenet.MetaUserContent;
using System;
using System.Linq;

namespace RALROZA.Model.sqlitenet
{
    public class BookClassFactory : IBookClassFactory
    {
        #region Fields

        private readonly IFileManager fileManager;
        private readonly ILogManager logger;
        private readonly IUser user;
        private readonly IConfiguration configuration;

        #endregion

        #region Methods

        private IFileManager GetFileManager()
        {
            return fileManager;
        }

        public BookClassFactory(IUser user, IFileManager fileManager, ILogManager logger, IConfiguration configuration)
        {
            this.fileManager = fileManager;
            this.logger = logger;
            this.user = user;
            this.configuration = configuration;
        }

        public IBookClass LoadBook(int versionId, string iebKey, Guid versionRef, Guid titleRef)
        {
            // Item1 is the shared content path; Item2 is the per-user content path.
            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);
            string communityPath = this.GetCommunityContentPath(titleRef);

            try
            {
                // The title GUID text serves as the community key, and BookClass appends Community
                // to it.
                return new BookClass(paths.Item1, paths.Item2, communityPath, logger, iebKey, titleRef.ToString(), versionId);
                
            }
            catch (DatabaseCorruptedException ex)
            {
                logger.Error("Error loading book", ex);
                // The sync time is reset before the second construction, and a second
                // DatabaseCorruptedException is not caught.
                configuration.ResetUcSyncTimeForUser(versionId);
                return new BookClass(paths.Item1, paths.Item2, communityPath, logger, iebKey, titleRef.ToString(), versionId);
            }
        }

        /// <summary>
        /// A caller can pass precomputed paths; only Item1 is read.
        /// </summary>
        public IBookClass LoadBookContent(string iebKey, Guid versionRef, Guid titleRef, int versionId,
            Tuple<string, string> paths = null)
        {
            BookClass book = new BookClass();

            if (paths == null)
            {
                paths = this.GetContentPaths(versionRef, titleRef);
            }

            book.LoadContent(iebKey, paths.Item1, this.logger, versionId);
            return book;
        }

        /// <summary>
        /// Replaces the given book's Content and MetaContent with new objects on a fresh
        /// connection.
        /// </summary>
        public IBookClass LoadBookContent(string iebKey, IBookClass book, Guid versionRef, Guid titleRef, int versionId)
        {
            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);

            book.LoadContent(iebKey, paths.Item1, this.logger, versionId);
            return book;
        }

        public IBookClass LoadBookMetaContent(string iebKey, IBookClass book, Guid versionRef, Guid titleRef, bool loadAll = true)
        {
            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);

            book.LoadMetaContent(iebKey, paths.Item1, this.logger, loadAll);
            return book;
        }
        
        public IBookClass LoadBookMetaContent(string iebKey, Guid versionRef, Guid titleRef, bool loadAll = true, Tuple<string, string> paths = null)
        {
            BookClass book = new BookClass();

            if (paths == null)
            {
                paths = this.GetContentPaths(versionRef, titleRef);
            }

            book.LoadMetaContent(iebKey, paths.Item1, this.logger, loadAll);
            return book;
        }

        /// <summary>
        /// The caller supplies content and metaContent, and LoadUserContent stores them on the new
        /// book.
        /// </summary>
        public IBookClass LoadBookUserContent(string iebKey, Guid versionRef, Guid titleRef, IContent content, IMetaContent metaContent, int versionId)
        {

            BookClass book = new BookClass();

            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);
            string communityPath = this.GetCommunityContentPath(titleRef);

            try
            {
                book.LoadUserContent(iebKey, paths.Item2, this.logger, communityPath, titleRef.ToString(), content, metaContent, versionId);
            }
            catch(DatabaseCorruptedException ex)
            {
                // Between the two attempts, getUserConfig has already deleted the damaged user
                // file, so the retry meets a missing file.
                logger.Error("Error loading book", ex);
                configuration.ResetUcSyncTimeForUser(versionId);
                book.LoadUserContent(iebKey, paths.Item2, this.logger, communityPath, titleRef.ToString(), content, metaContent, versionId);
            }

            return book;
        }
        
        public IBookClass LoadBookMetaUserContent(string iebKey, Guid versionRef, Guid titleRef)
        {
            BookClass book = new BookClass();

            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);
            try
            {
                book.LoadMetaUserContent(iebKey, paths.Item2, this.logger);
                
            }
            
            catch (DatabaseCorruptedException ex)
            {
                logger.Error("Error loading book", ex);
                // The version id is looked up in configuration.VersionInfo by versionRef. First
                // throws InvalidOperationException when no entry matches, and the retry then does
                // not run.
                configuration.ResetUcSyncTimeForUser(configuration.VersionInfo.First(x => x.Value.VersionRef == versionRef).Key);
                book.LoadMetaUserContent(iebKey, paths.Item2, this.logger);
            }

            return book;
        }
        
        /// <summary>
        /// Applies the same recovery as above, but to a book supplied by the caller.
        /// </summary>
        public IBookClass LoadBookMetaUserContent(string iebKey, IBookClass book, Guid versionRef, Guid titleRef)
        {
            Tuple<string, string> paths = this.GetContentPaths(versionRef, titleRef);
            try
            {
                book.LoadMetaUserContent(iebKey, paths.Item2, this.logger);
            }
            
            catch (DatabaseCorruptedException ex)
            {
                logger.Error("Error loading book", ex);
                configuration.ResetUcSyncTimeForUser(configuration.VersionInfo.First(x => x.Value.VersionRef == versionRef).Key);
                book.LoadMetaUserContent(iebKey, paths.Item2, this.logger);
            }
            
            return book;
        }

        /// <summary>
        /// The content path is CreatePath(title, version). The user path puts the user's UserUID in
        /// front, so each user has a separate notes file per version.
        /// </summary>
        private Tuple<string, string> GetContentPaths(Guid versionRef, Guid titleRef)
        {
            return new Tuple<string, string>(
                this.GetFileManager().CreatePath(
                    titleRef.ToString(),
                    versionRef.ToString()
                ),
                this.fileManager.CreatePath(
                    user.UserUID,
                    titleRef.ToString(),
                    versionRef.ToString()
                )
            );
        }

        /// <summary>
        /// The community path is the title folder plus a file name made of the title GUID followed
        /// by _Community, shared by all versions of the title.
        /// </summary>
        private string GetCommunityContentPath(Guid titleRef)
        {
            return this.GetFileManager().CreatePath(
                titleRef.ToString(),
                titleRef + "_Community"
            );
        }

        /// <summary>
        /// Checks only the shared content file, not the user or community file.
        /// </summary>
        public bool DoesBookFileExist(Guid versionRef, Guid titleRef)
        {
            return this.fileManager.ConfirmPath(titleRef.ToString(), versionRef.ToString());
        }

        /// <summary>
        /// Copies the file to the same content path that GetContentPaths returns as Item1.
        /// </summary>
        public void CopyToLibrary(string filepath, IVersionInfoLocal version, Guid versionRef, Guid titleRef)
        {
            string versionFilename = this.fileManager.CreatePath(titleRef.ToString(), versionRef.ToString());
            fileManager.CopyToPath(filepath, versionFilename);
        }

        #endregion
    }
}
