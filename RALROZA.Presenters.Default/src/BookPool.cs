using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet;
using RALROZA.Utility.Exceptions;

namespace RALROZA.Presenters.Default
{
    /// <remarks>
    /// Books are removed one at a time: access loops cancelled together remove the same book at once, and a book's
    /// databases closed twice at once crash the process.
    /// </remarks>
    public class BookPool
    {
        readonly ConcurrentDictionary<int, BookInfos> books;
        readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, BookInfos>> userContents;
        readonly IFileManager fileManager;

        public BookPool(IFileManager fileManager)
        {
            this.books = new ConcurrentDictionary<int, BookInfos>();
            userContents = new ConcurrentDictionary<Guid, ConcurrentDictionary<int, BookInfos>>();
            this.fileManager = fileManager;
        }

        /// <summary>
        /// Tries to add a book to the book pool.
        /// Will try to open all of the tables for the versionId, if possible and cache them. The book should be unlocked
        ///     at this time.
        /// Will throw if the book cannot be loaded after repeated attempts.
        /// 
        /// What happens is:
        /// 
        /// Construct a database based on the version ID
        /// Load all meta table objects from the book version, store in memory
        /// Either load content tables, or dont. Cache if available.
        /// 
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        public IBookClass AddBook(
            int versionId, 
            IConfiguration configuration)
        {
            int addFailures = 0;

            do
            {

                try
                {
                    var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

                    if (!configuration.VersionInfo.ContainsKey(versionId))
                    {
                        Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                        throw new InvalidVersionIdException();
                    }

                    // A book may not be downloaded, and not be in the book pool.
                    // We create a placeholder book for such. 
                    if (!IsDownloaded(versionId, configuration) && !books.ContainsKey(versionId))
                    {
                        Service.Log.WarnFormat("Version {0} is not downloaded and not in the collection. It has been added as an empty book state.", versionId);
                        if (
                            userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
                            && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId)
                        )
                            return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
                        throw new InvalidOperationException("Version " + versionId + " is not downloaded."); // the catch counts it: tested again, ten times at most
                    }

                    // Possible to have meta content loaded, but not downloaded yet. 
                    // Have to test for that:
                    if (!IsDownloaded(versionId, configuration) && books.ContainsKey(versionId))
                    {
                        Service.Log.WarnFormat("Version {0} is not downloaded, but in the collection. Returning the empty book state.", versionId);
                        if (
                            userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
                            && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId)
                        )
                            return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
                        throw new InvalidOperationException("Version " + versionId + " is not downloaded."); // the catch counts it: tested again, ten times at most
                    }

                    if (!userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID)))
                    {
                        userContents.TryAdd(
                            Guid.Parse(configuration.InitializedUser.UserUID),
                            new ConcurrentDictionary<int, BookInfos>()
                        );
                    }

                    // Is our book pool aware of this version identifier?
                    if (books.ContainsKey(versionId) && books[versionId] != null)
                    {
                        // Perhaps we've loaded the meta content for the version already. We need to load the
                        // book content df table now.
                        if (!books[versionId].IsContentLoaded)
                        {
                            Service.Log.InfoFormat("Version {0} did not have book content loaded. Adding it.", versionId);
                            bcf.LoadBookContent(
                                GetKey(versionId, configuration),
                                books[versionId].Book,
                                configuration.VersionInfo[versionId].VersionRef,
                                configuration.VersionInfo[versionId].TitleRef,
                                versionId
                            );
                        }

                        if (!userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID)) 
                            || !userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId))
                        {
                            if (!userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId))
                            {
                                var newUserContent = new BookInfos(bcf.LoadBookUserContent(
                                    GetKey(versionId, configuration),
                                    configuration.VersionInfo[versionId].VersionRef,
                                    configuration.VersionInfo[versionId].TitleRef,
                                    books[versionId].Book.Content,
                                    books[versionId].Book.MetaContent,
                                    versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                                        configuration.VersionInfo[versionId]);
                                // Another load of the book may have added the user's content meanwhile: this one is then not kept.
                                if (!userContents[Guid.Parse(configuration.InitializedUser.UserUID)].TryAdd(versionId, newUserContent))
                                    newUserContent.Book.DisposeUserContentOfBook();
                            }

                            Service.Log.InfoFormat("Version {0} did not have user content loaded. Adding it.", versionId);
                        }

                        

                        Service.Log.InfoFormat("Version {0} was returned from the book pool as it was there already.", versionId);
                        if (userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
                            && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId))
                            return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
                        continue; // skip to test again (?)
                        
                    }

                    // Else completely unaware, meaning the versionId has not been allocated, and we didn't crash on
                    // the downloaded property.

                    if (books.ContainsKey(versionId) && books[versionId] == null)
                    {
                        books.TryRemove(versionId, out _);
                    }

                    Service.Log.InfoFormat("Version {0} being added to the book pool.", versionId);
                    books.TryAdd(versionId, null);
                    books[versionId] = new BookInfos(bcf.LoadBookContent(
                        GetKey(versionId, configuration),
                        configuration.VersionInfo[versionId].VersionRef,
                        configuration.VersionInfo[versionId].TitleRef,
                        versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                            configuration.VersionInfo[versionId]);

                    var userContent = new BookInfos(bcf.LoadBookUserContent(
                            GetKey(versionId, configuration),
                            configuration.VersionInfo[versionId].VersionRef,
                            configuration.VersionInfo[versionId].TitleRef,
                            books[versionId].Book.Content,
                            books[versionId].Book.MetaContent,
                            versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                            configuration.VersionInfo[versionId]);
                    if (
                        !userContents[Guid.Parse(configuration.InitializedUser.UserUID)].TryAdd(
                        versionId, userContent
                        )
                    )
                    {
                        userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book.DisposeUserContentOfBook();
                        userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId] = userContent;
                    }

                    Service.Log.InfoFormat("Version {0} was added to the book pool.", versionId);

                    if (userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
                        && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId))
                        return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
                    continue; // skip to test again (?)

                }

                catch (Exception)
                {
                    Service.Log.InfoFormat("Failed to add book {0}.", versionId);
                    if (++addFailures >= 10) throw;
                }

            } while (true);
        }

        public IBookClass AssertGetBookInPool(Guid versionRef)
        {
            var versionId = books.First(x => x.Value.VersionInfo.VersionRef == versionRef).Value;

            if (versionId == null || !versionId.IsContentLoaded)
                return null;

            return versionId.Book;
        }

        public IBookClass AssertGetBookInPool(int versionId, IConfiguration configuration)
        {
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            var Book = books.ContainsKey(versionId) && books[versionId] != null && books[versionId].IsContentLoaded ? books[versionId].Book : null;

            if (
                !userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
            )
            {
                userContents.TryAdd(
                    Guid.Parse(configuration.InitializedUser.UserUID),
                    new ConcurrentDictionary<int, BookInfos>()
                );
            }

            if (
                !userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId) && Book != null
            )
            {
                userContents[Guid.Parse(configuration.InitializedUser.UserUID)].TryAdd(versionId, new BookInfos(bcf.LoadBookUserContent(
                                GetKey(versionId, configuration),
                                configuration.VersionInfo[versionId].VersionRef,
                                configuration.VersionInfo[versionId].TitleRef,
                                Book.Content,
                                Book.MetaContent,
                                versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                                    configuration.VersionInfo[versionId])
                                );
            }

            if (Book != null)
            {
                Service.Log.InfoFormat("Book version {0} was successfully assert fetched from the pool.", versionId);
            }
            else
            {
                var msg = "Book version {0} could not be fetched from the pool, book access may have been revoked or the book deleted.";
                Service.Log.ErrorFormat(msg, versionId);
                throw new System.Exception(string.Format(msg, versionId));
            }

            return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;

        }

        /// <summary>
        /// See AddBook(int versionId).
        /// This version interfaces with the global identifier instead of the local one.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        public IBookClass AddBook(Guid versionId, IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return AddBook(GuidToId(versionId, configuration), configuration);
        }

        /// <summary>
        /// Only loads the user content of a book. The content must be loaded beforehand.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        public IBookClass AddBookContent(
            int versionId,
            IConfiguration configuration)
        {

            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            // Temp book
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            userContents[Guid.Parse(configuration.InitializedUser.UserUID)].TryAdd(versionId, new BookInfos(bcf.LoadBookUserContent(
                            GetKey(versionId, configuration),
                            configuration.VersionInfo[versionId].VersionRef,
                            configuration.VersionInfo[versionId].TitleRef,
                            books[versionId].Book.Content,
                            books[versionId].Book.MetaContent,
                            versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                                configuration.VersionInfo[versionId])
                            );

            // A book may not be downloaded, and not be in the book pool.
            // We create a placeholder book for such. 
            if (!IsDownloaded(versionId, configuration) && !books.ContainsKey(versionId))
            {
                return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
            }

            // Possible to have meta content loaded, but not downloaded yet. 
            // Have to test for that:
            if (!IsDownloaded(versionId, configuration) && books.ContainsKey(versionId))
            {
                return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
            }

            // Is our book pool aware of this version identifier?
            if (books.ContainsKey(versionId) && books[versionId] != null)
            {
                // Perhaps we've loaded the meta content for the version already. We need to load the
                // book content df table now.
                if (!books[versionId].IsContentLoaded)
                {
                    bcf.LoadBookContent(
                        GetKey(versionId, configuration),
                        books[versionId].Book,
                        configuration.VersionInfo[versionId].VersionRef,
                        configuration.VersionInfo[versionId].TitleRef,
                        versionId
                    );
                }

                return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;
            }

            books.TryAdd(versionId, new BookInfos(bcf.LoadBookContent(
                GetKey(versionId, configuration),
                configuration.VersionInfo[versionId].VersionRef,
                configuration.VersionInfo[versionId].TitleRef,
                versionId), configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                    configuration.VersionInfo[versionId]));

            return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;

        }

        /// <summary>
        /// Loads the meta content of a book, together with the user content.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        public Tuple<IBookClass, IBookClass> AddBookMetaContent(
            int versionId,
            IConfiguration configuration, bool loadAll = true)
        {

            // Temp book
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            userContents[Guid.Parse(configuration.InitializedUser.UserUID)].TryAdd(versionId, new BookInfos(bcf.LoadBookUserContent(
                            GetKey(versionId, configuration),
                            configuration.VersionInfo[versionId].VersionRef,
                            configuration.VersionInfo[versionId].TitleRef,
                            books[versionId].Book.Content,
                            books[versionId].Book.MetaContent,
                            versionId), 
                        configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                                configuration.VersionInfo[versionId])
                            );

            // A book may not be downloaded, and not be in the book pool.
            // We create a placeholder book for such. 
            if (!IsDownloaded(versionId, configuration) && !books.ContainsKey(versionId))
            {
                return new Tuple<IBookClass, IBookClass>(NotDownloadedAddBook(versionId, configuration), userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            // Possible to have meta content loaded, but not downloaded yet. 
            // Have to test for that:
            if (!IsDownloaded(versionId, configuration) && books.ContainsKey(versionId))
            {
                return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            // Is our book pool aware of this version identifier?
            if (books.ContainsKey(versionId) && books[versionId] != null)
            {
                // Perhaps we've loaded the meta content for the version already. We need to load the
                // book content df table now.
                if (!books[versionId].IsContentLoaded)
                {
                    bcf.LoadBookMetaContent(
                        GetKey(versionId, configuration),
                        books[versionId].Book,
                        configuration.VersionInfo[versionId].VersionRef,
                        configuration.VersionInfo[versionId].TitleRef, loadAll
                    );
                }

                return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            books.TryAdd(versionId, new BookInfos(bcf.LoadBookMetaContent(
                GetKey(versionId, configuration),
                configuration.VersionInfo[versionId].VersionRef,
                configuration.VersionInfo[versionId].TitleRef, true),
                    configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                    configuration.VersionInfo[versionId]));

            return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);

        }

        /// <summary>
        /// Works with the global, as opposed to the local, identifier.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        public IBookClass AddBookContent(
            Guid versionId,
            IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return AddBookContent(GuidToId(versionId, configuration), configuration);
        }

        public bool AddBookToLibrary(
            string filepath,
            out int localVersion, 
            ISyncManager sync,
            IConfiguration configuration)
        {
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            localVersion = -1;
            IVersionInfoLocal version;
            if (!VerifyBookFile(filepath, out version, sync, configuration))
                return false;

            localVersion = version.Id;
            bcf.CopyToLibrary(
                filepath,
                version,
                configuration.VersionInfo[localVersion].VersionRef,
                configuration.VersionInfo[localVersion].TitleRef
                );
            return true;
        }

        public Tuple<IBookClass, IBookClass> AddBookMetaUserContent(
            int versionId,
            IConfiguration configuration)
        {

            // Temp book
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }


            // A book may not be downloaded, and not be in the book pool.
            // We create a placeholder book for such. 
            if (!IsDownloaded(versionId, configuration) && !books.ContainsKey(versionId))
            {
                return new Tuple<IBookClass, IBookClass>(NotDownloadedAddBook(versionId, configuration), userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            // Possible to have meta content loaded, but not downloaded yet. 
            // Have to test for that:
            if (!IsDownloaded(versionId, configuration) && books.ContainsKey(versionId))
            {
                return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            // Is our book pool aware of this version identifier?
            if (books.ContainsKey(versionId) && books[versionId] != null)
            {
                // Perhaps we've loaded the meta content for the version already. We need to load the
                // book content df table now.
                if (!books[versionId].IsUserContentLoaded)
                {
                    bcf.LoadBookMetaUserContent(
                        GetKey(versionId, configuration),
                        books[versionId].Book,
                        configuration.VersionInfo[versionId].VersionRef,
                        configuration.VersionInfo[versionId].TitleRef
                    );
                }

                return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);
            }

            books.TryAdd(versionId, new BookInfos(bcf.LoadBookMetaUserContent(
                GetKey(versionId, configuration),
                configuration.VersionInfo[versionId].VersionRef,
                configuration.VersionInfo[versionId].TitleRef),
                configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId],
                    configuration.VersionInfo[versionId]));

            return new Tuple<IBookClass, IBookClass>(books[versionId].Book, userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book);

        }

        /// <summary>
        /// Used for tear down. Clears the database disposes the books.
        /// </summary>
        public void ForceDispose(IConfiguration configuration)
        {
            foreach (var version in books.Keys)
            {
                ForceRemoveBook(version, configuration, false);
            }

            books.Clear();
        }

        /// <summary>
        /// Used for tear down. Disposes the current user's content of the books, and a book itself once no other user reads it
        /// (its content stays open for them).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveUserBooks(IConfiguration configuration)
        {
            if (!userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID)))
                return;

            foreach (var version in userContents[Guid.Parse(configuration.InitializedUser.UserUID)])
            {
                version.Value.Book.DisposeUserContentOfBook();

                if (userContents.Where(y => y.Key != Guid.Parse(configuration.InitializedUser.UserUID))
                    .SelectMany(x => x.Value.Select(y => y.Key)).All(z => z != version.Key))
                {
                    RemoveBook(version.Key, configuration);
                }
            }

            userContents.TryRemove(Guid.Parse(configuration.InitializedUser.UserUID), out _);

        }

        /// <summary>
        /// Records the reading activities of all books in the pool.
        /// </summary>
        public void RecordActivities(IConfiguration configuration)
        {
            foreach (var version in books.Keys)
            {
                InternalRecord(version, configuration);
            }
        }

        /// <summary>
        /// Resets the activity timers of all books in the pool.
        /// </summary>
        public void ResumeActivities(IConfiguration configuration)
        {
            foreach (var version in books.Keys)
            {
                books[version].ResetActivityTimers();
            }
        }

        /// <summary>
        /// Returns the book from the pool, adding it first if it is not there yet.
        /// Note: Can be costly the first time. 
        /// Local ID version.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        public IBookClass GetBook(int versionId, IConfiguration configuration)
        {
            // Temp book
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);

            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            if (!userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID)))
            {
                userContents.TryAdd(
                    Guid.Parse(configuration.InitializedUser.UserUID),
                    new ConcurrentDictionary<int, BookInfos>()
                );
            }

            // A book in the pool for another user has no user content of this user yet: AddBook loads it.
            if (books.ContainsKey(versionId) && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(versionId))
                return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][versionId].Book;

            return AddBook(versionId, configuration);
        }

        /// <summary>
        /// See GetBook.
        /// Works with the global, as opposed to the local, identifier.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        public IBookClass GetBook(Guid versionId, IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            if (books.ContainsKey(GuidToId(versionId, configuration)) && userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID))
                && userContents[Guid.Parse(configuration.InitializedUser.UserUID)].ContainsKey(GuidToId(versionId, configuration)))
                return userContents[Guid.Parse(configuration.InitializedUser.UserUID)][GuidToId(versionId, configuration)].Book;

            return AddBook(GuidToId(versionId, configuration), configuration);
        }

        /// <summary>
        /// Retrieves harmless metadata about the book.
        /// Local ID version.
        /// </summary>
        /// <returns>The book infos.</returns>
        /// <param name="versionId">Version identifier.</param>
        public Tuple<ITitleInfoLocal, IVersionInfoLocal> GetBookInfos(int versionId, IConfiguration configuration)
        {
            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            if (books.ContainsKey(versionId))
                return new Tuple<ITitleInfoLocal, IVersionInfoLocal>(books[versionId].TitleInfo, books[versionId].VersionInfo);
            return new Tuple<ITitleInfoLocal, IVersionInfoLocal>(configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId], configuration.VersionInfo[versionId]);
        }

        /// <summary>
        /// Retrieves harmless metadata about the book.
        /// Works with the global, as opposed to the local, identifier.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        public Tuple<ITitleInfoLocal, IVersionInfoLocal> GetBookInfos(Guid versionId, IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return GetBookInfos(GuidToId(versionId, configuration), configuration);
        }

        private string GetKey(int versionId, IConfiguration configuration)
        {
            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return configuration.GetA(versionId).b;
        }

        private int GuidToId(Guid versionId, IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return configuration.VersionInfo.FirstOrDefault(x => x.Value.VersionRef == versionId).Value.Id;
        }

        /// <summary>
        /// Checks if the book has been downloaded.
        /// Local ID version.
        /// </summary>
        /// <returns><c>true</c>, if the book has been downloaded, <c>false</c> otherwise.</returns>
        /// <param name="versionId">Version identifier.</param>
        public bool IsDownloaded(int versionId, IConfiguration configuration)
        {
            if (!configuration.VersionInfo.ContainsKey(versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with local version Id " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return configuration.VersionInfo[versionId].IsDownloaded;
        }

        /// <summary>
        /// Checks if the book is in the book pool.
        /// Local ID version.
        /// </summary>
        /// <returns>The loaded status of the book.</returns>
        /// <param name="versionId">Version identifier.</param>
        public BookLoadedStatus IsInBookPool(int versionId, IConfiguration config)
        {
            BookLoadedStatus bookStatus;

            if (!books.ContainsKey(versionId))
                bookStatus = BookLoadedStatus.NOT_LOADED;
            else if (books[versionId] != null 
                && books[versionId].IsContentLoaded 
                && userContents.ContainsKey(Guid.Parse(config.InitializedUser.UserUID)) 
                && userContents[Guid.Parse(config.InitializedUser.UserUID)].ContainsKey(versionId))
                bookStatus = BookLoadedStatus.FULLY_LOADED;
            else if (
                books[versionId] != null 
                && books[versionId].IsContentLoaded
                && !books[versionId].IsUserContentLoaded 
                && (!userContents.ContainsKey(Guid.Parse(config.InitializedUser.UserUID)) 
                    || !userContents[Guid.Parse(config.InitializedUser.UserUID)].ContainsKey(versionId))
            )
                bookStatus = BookLoadedStatus.CONTENT_ONLY;
            else
                bookStatus = BookLoadedStatus.LOADED_EMPTY;

            Service.Log.InfoFormat("Version {0} was checked for book pool presence. Result: {1}", versionId, bookStatus);
            return bookStatus;
        }

        public System.Collections.Generic.IEnumerable<int> IntersectVersions(System.Collections.Generic.IEnumerable<int> versionIDs, IConfiguration config)
        {
            return versionIDs.Intersect(books.Where(x => IsInBookPool(x.Key, config) == BookLoadedStatus.FULLY_LOADED)
                .ToDictionary(x => x.Key, x => x.Value).Keys).ToList();
        }

        /// <summary>
        /// Checks if the book is in the book pool.
        /// See IsInBookPool(int versionId) for details.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        public BookLoadedStatus IsInBookPool(Guid versionId, IConfiguration configuration)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            return IsInBookPool(GuidToId(versionId, configuration), configuration);
        }

        /// <summary>
        /// Adds a book to the pool that appears to be same but is completely blank and in our
        /// complete control.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="configuration">Configuration</param>
        private IBookClass NotDownloadedAddBook(int versionId, IConfiguration configuration)
        {
            books.TryAdd(versionId, new BookInfos(null, configuration.TitleInfo[configuration.VersionInfo[versionId].TitleId], configuration.VersionInfo[versionId]));
            return books[versionId].Book;
        }

        /// <summary>
        /// Removes a book from the LRU cache, disposing all resources related to it.
        /// If a book is downloaded, it's not removed from the cache until after files are replaced,
        /// so you should be fine...this will cause the underlying databse to go boom though. If removeFromCollection is true, it will not stay in the
        /// LRU collection.
        /// Local ID version.
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="removeFromCollection">Whether to remove from the LRU collection.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveBook(int versionId, IConfiguration configuration, bool removeFromCollection = true)
        {
            try
            {

                // Remove the user content of the book.

                if (userContents.ContainsKey(Guid.Parse(configuration.InitializedUser.UserUID)))
                {
                    var userId = Guid.Parse(configuration.InitializedUser.UserUID);
                    userContents[userId][versionId].Book.DisposeUserContentOfBook();
                    userContents[userId].TryRemove(versionId, out _);
                    if (!userContents[userId].Any())
                        userContents.TryRemove(userId, out _);
                }

                
                if (!userContents.SelectMany(x => x.Value.Select(y => y.Key)).All(z => z != versionId))
                    return;

                Service.Log.InfoFormat("Version {0} being removed from the pool.", versionId);

                if (!books.ContainsKey(versionId))
                {
                    Service.Log.WarnFormat("Version {0} was not in the book pool. No-op returning.", versionId);
                    return;
                }

                if (books != null && books[versionId] != null && books[versionId].Book != null)
                {
                    books[versionId].Book.DisposeBook();
                    books[versionId].Book = null;
                    Service.Log.InfoFormat("Version {0} disposed successfully.", versionId);
                }

                // Fun: Non-availability of our caches can cause this method to blow up, if there is no page 1.
                // This can happen if the user is exiting for some reason, even when there is nothing in
                // the cache.
                InternalRecord(versionId, configuration);

                if (books.ContainsKey(versionId))
                {
                    if (books[versionId] != null)
                    {
                        books[versionId].TitleInfo = null;
                        books[versionId].VersionInfo = null;
                    }

                    if (removeFromCollection)
                        books.TryRemove(versionId, out _);
                }


                System.GC.Collect();
            }
            catch (Exception e)
            {
                Service.Log.ErrorFormat("Could not dispose the version with ID {0}", versionId);
                Service.Log.Error("Error in disposal was: ", e);
            }
        }

        /// <summary>
        /// Force removes a book
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="removeFromCollection">Whether to remove from the LRU collection.</param>
        public void ForceRemoveBook(int versionId, IConfiguration configuration, bool removeFromCollection = true)
        {
            try
            {
                Service.Log.InfoFormat("Version {0} being removed from the pool.", versionId);

                if (!books.ContainsKey(versionId))
                {
                    Service.Log.WarnFormat("Version {0} was not in the book pool. No-op returning.", versionId);
                    return;
                }

                if (books != null && books[versionId] != null && books[versionId].Book != null)
                {
                    books[versionId].Book.DisposeBook();
                    books[versionId].Book = null;
                    Service.Log.InfoFormat("Version {0} disposed successfully.", versionId);
                }

                // Fun: Non-availability of our caches can cause this method to blow up, if there is no page 1.
                // This can happen if the user is exiting for some reason, even when there is nothing in
                // the cache.
                InternalRecord(versionId, configuration);

                if (books.ContainsKey(versionId))
                {
                    if (books[versionId] != null)
                    {
                        books[versionId].TitleInfo = null;
                        books[versionId].VersionInfo = null;
                    }

                    if (removeFromCollection)
                        books.TryRemove(versionId, out _);
                }


                System.GC.Collect();
            }
            catch (Exception e)
            {
                Service.Log.ErrorFormat("Could not dispose the version with ID {0}", versionId);
                Service.Log.Error("Error in disposal was: ", e);
            }
        }

        private void InternalRecord(int versionId, IConfiguration configuration)
        {
            // Don't do anything if it's not a real book object.
            if (books.ContainsKey(versionId)
                && books[versionId] != null
                && books[versionId].OpenTime != DateTime.MinValue
                && books[versionId].TitleInfo != null)
            {
                var license = new LicensePresenter(configuration);
                license.PutLocalActivity(
                    books[versionId].UsageTimer.Elapsed.Minutes,
                    books[versionId].TitleInfo.Id,
                    books[versionId].OpenTime);
            }
        }

        /// <summary>
        /// See RemoveBook(int versionId)
        /// </summary>
        /// <param name="versionId">Version identifier.</param>
        /// <param name="removeFromCollection">Whether to remove from the LRU collection.</param>
        public void RemoveBook(Guid versionId, IConfiguration configuration, bool removeFromCollection = true)
        {
            if (configuration.VersionInfo.All(x => x.Value.VersionRef != versionId))
            {
                Service.Log.Error("Could not complete book pool request. The book with global version GUID " + versionId + " was not found.");
                throw new InvalidVersionIdException();
            }

            RemoveBook(GuidToId(versionId, configuration), configuration, removeFromCollection);
        }

        /// <summary>
        /// Verifies whether the .ralroza filename is supposed to be a part
        /// of our service. It does so by checking whether the global version ID
        /// key is in the database. Additionally a file decryption is attempted
        /// in order to verify that the file is what it's supposed to be.
        /// If successful, the global identifier should be copied to a local one.
        /// </summary>
        /// <returns><c>true</c>, if the file correctly decrypts to a .ralroza, and the ID is valid.</returns>
        /// <param name="filepath">The full filepath of the file.</param>
        /// <param name="version"> The database objects stored to disk with ralroza. </param>
       
        public bool VerifyBookFile(string filepath, out IVersionInfoLocal version, ISyncManager sync,
            IConfiguration configuration)
        {
            var bcf = new BookClassFactory(
                        configuration.InitializedUser,
                        fileManager,
                        Service.Log,
                        configuration);
            version = null;

            var filename = Path.GetFileNameWithoutExtension(filepath);
            Guid versionGuid;

            // Guid valid?
            if (!Guid.TryParse(filename, out versionGuid))
                return false;

            // Versionid in database?
            if (!configuration.VersionInfo.Any(x => x.Value.VersionRef == versionGuid))
                return false;

            var versionObj = configuration.VersionInfo.Where(x => x.Value.VersionRef == versionGuid).First().Value;

            try
            {
                if (sync.RequestKey(versionObj.VersionRef, out var key, out var iv) != StatusCode.Success)
                    return false;
                bcf.LoadBookContent(key, versionObj.VersionRef, versionObj.TitleRef,
                    versionObj.Id, new Tuple<string, string>(filepath, "")).DisposeBook();
                configuration.InsertA(versionObj.Id, key);
            }
            catch (Exception)
            {
                return false;
            }

            version = versionObj;
            return true;
        }
    }
}
