/*
 * Records a reader's history in a book and pages through it for display. Each Add method takes the
 * title and title path of an id from book.MetaContent and passes them with a HistoryType to
 * book.UserContent.AddHistory. Both constructors first seed a Navigation entry for the first root
 * header when the history is empty. GetLastAppClosure and GetLastAppClosurePosition scan recent
 * history for the newest app-closure record to restore a reading position. The paged methods turn
 * a UI index into an offset before numbering the fetched items. DeleteResources needs the
 * three-argument constructor, since the other leaves configuration and syncManager null.
 */
#nullable disable
using System;
using System.Collections.Generic;
using RALROZA.Common;
using System.Linq;
using Newtonsoft.Json.Linq;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Interfaces.Views;
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// The main controller object for interacting with a Book in the default app
    /// </summary>
    public class ActionPresenter
    {
        private readonly IBookClass book;
        /// <summary>
        /// Set only by the three-argument constructor; DeleteResources is the one member that reads
        /// this field and configuration.
        /// </summary>
        private readonly ISyncManager syncManager;
        private readonly IConfiguration configuration;

        public ActionPresenter(IBookClass newBook)
        {
            book = newBook;

            // Asking for one entry is enough to tell whether any history exists; when it is empty
            // and the book has no root headers, First() throws.
            if (!GetTopHistoryList(1).Any())
            {
                AddNavigation(book.MetaContent.RootHeaders.First().Id);
            }
        }

        public ActionPresenter(IBookClass newBook, ISyncManager syncManager, IConfiguration config)
        {
            book = newBook;
            configuration = config;
            // Seeding runs before syncManager is assigned, which works because AddNavigation only
            // touches book.
            if (!GetTopHistoryList(1).Any())
            {
                AddNavigation(book.MetaContent.RootHeaders.First().Id);
            }
            this.syncManager = syncManager;
        }

        /// <summary>
        /// Passes percentage as text in the slot AddLinkNavigation uses for rawData, and
        /// GetLastAppClosurePosition parses it back from RawData, so 40 is saved as "40" and read
        /// back as 40. Any exception from the store is logged and null is returned, so callers must
        /// handle null.
        /// </summary>
        public IGenericHistoryItem AddAppClosure(int headId, int percentage)
        {
            try
            {
                return book.UserContent.AddHistory(
                    HistoryType.AppClosure,
                    headId,
                    book.MetaContent.GetTitle(headId),
                    GetTitlePath(headId),
                    percentage.ToString(),
                    "",
                    "");
            }
            catch (Exception)
            {
                Service.Log.Error("App closure could not be saved. Database may not have been in valid state.");
            }
            return null;
        }

        public IGenericHistoryItem AddExternalWebsite(string externalWebsiteUrl, string pageTitle)
        {
            // With a page title, that title becomes the entry title and the URL becomes its path;
            // without one, the URL becomes the title and the path is empty. The object id is
            // always 0 for these entries.
            return book.UserContent.AddHistory(HistoryType.ExternalWebsiteClick, 0,
                !string.IsNullOrEmpty(pageTitle) ? pageTitle : externalWebsiteUrl,
                !string.IsNullOrEmpty(pageTitle) ? externalWebsiteUrl : string.Empty, "", "", "");
        }
        
        /// <summary>
        /// A two-argument call such as AddLinkNavigation(5, "x") binds here, because C# prefers the
        /// overload that needs no default filled in, so "x" becomes the selector and rawData stays
        /// empty.
        /// </summary>
        public IGenericHistoryItem AddLinkNavigation(int headId, string selector = null)
        {
            return AddLinkNavigation(headId, string.Empty, selector);
        }

        public IGenericHistoryItem AddLinkNavigation(int headId, string rawData, string selector = null)
        {
            return book.UserContent.AddHistory(
                HistoryType.LinkClick,
                headId,
                book.MetaContent.GetTitle(headId),
                GetTitlePath(headId),
                rawData,
                "",
                selector);
        }

        public IGenericHistoryItem AddNavigation(int headId)
        {
            return book.UserContent.AddHistory(
                HistoryType.Navigation,
                headId,
                book.MetaContent.GetTitle(headId),
                GetTitlePath(headId),
                "",
                "",
                "");
        }

        /// <summary>
        /// Resource entries carry no title path; outspots goes in the sixth slot, which the other
        /// Add methods leave empty.
        /// </summary>
        public IGenericHistoryItem AddResource(int resourceId, string outspots)
        {
            return book.UserContent.AddHistory(
                HistoryType.ResourceClick,
                resourceId,
                book.MetaContent.GetResource(resourceId).Title,
                "",
                "",
                outspots,
                "");
        }

        /// <summary>
        /// Local history is deleted first; versionId is then narrowed to int to index
        /// configuration.VersionInfo, and the matching VersionRef goes to the sync manager. If the
        /// lookup or the call throws, local history is already gone.
        /// </summary>
        public void DeleteResources(long versionId)
        {
            book.UserContent.DeleteHistory();
            Guid versionRef = configuration.VersionInfo[(int)versionId].VersionRef;
            syncManager.DeleteHistory(versionRef);
        }

        public IGenericHistoryItem AddScrubLink(int headId)
        {
            return book.UserContent.AddHistory(
                HistoryType.ScrubClick,
                headId,
                book.MetaContent.GetTitle(headId),
                GetTitlePath(headId),
                "",
                "",
                "");
        }

        /// <summary>
        /// A complex query must be a JSON object with a userString property. Its value replaces the
        /// humanReadableQuery argument and is removed from the stored JSON, and currentFilter is
        /// added when no filter property exists. A simple query "cat" with filter "f" is stored as
        /// {"query":"cat","filter":"f"}. The object id slot records 1 for complex and 0 for simple.
        /// </summary>
        public IGenericHistoryItem AddSearchPerformed(string query, bool isComplex, string humanReadableQuery, string currentFilter)
        {
            string result;
            if (isComplex)
            {
                var obj = JObject.Parse(query);
                humanReadableQuery = obj.Property("userString").Value.ToString();
                obj.Property("userString").Remove();
                if (obj.Property("filter") == null || obj.Property("filter").Value.ToString().Trim().Length == 0)
                {
                    obj.Add("filter", currentFilter);
                }

                result = obj.ToString();
            }
            else
            {
                result = new JObject(
                    new JProperty("query", query),
                    new JProperty("filter", currentFilter)).ToString();
            }

            return book.UserContent.AddHistory(
                HistoryType.SearchPerformed,
                isComplex ? 1 : 0,
                humanReadableQuery,
                "",
                result);
        }


        /// <summary>
        /// Uses the shorter AddHistory overload, so no raw data is passed.
        /// </summary>
        public IGenericHistoryItem AddSearchResultNavigation(int headId)
        {
            return book.UserContent.AddHistory(
                HistoryType.SearchResultNavigation,
                headId,
                book.MetaContent.GetTitle(headId),
                GetTitlePath(headId));
        }


        public int GetCurrentScopeHistoryCount(HistoryType scope)
        {
            // HistoryType.None stands for all types, so the total count is used instead of a
            // per-type count.
            if (scope == HistoryType.None)
            {
                return book.UserContent.GetHistoryItemsCount();
            }
            return book.UserContent.GetHistoryItemsCountForType(scope);
        }

        public IGenericHistoryItem GetHistoryItem(int index)
        {
            return book.UserContent.GetHistoryItem(index);
        }

        public KeyValuePair<int, int> GetLastAppClosurePosition(int count = 50)
        {
            // Only the count entries returned by GetTopHistoryList are searched. Closures whose
            // head id is no longer in EveryDoc are dropped, so a record outside that window or for
            // a removed document is ignored.
            var closure = GetTopHistoryList(count)
                .Where(x => x.Type == HistoryType.AppClosure && book.MetaContent.EveryDoc.Contains(x.ObjectId))
                .ToList();

            if (closure.Any())
            {
                // With closures (12, "40") at 10:00 and (7, "85") at 11:00, the result is (7, 85);
                // a RawData that is not a number gives position 0.
                var latest = closure
                    .OrderByDescending(x => x.CreationDate)
                    .First();

                int.TryParse(latest.RawData, out int position);

                return new KeyValuePair<int, int>(latest.ObjectId, position);
            }

            // With no usable closure, the header mapped to the lowest spine id is returned with
            // position 0.
            return new KeyValuePair<int, int>(book.MetaContent.SpineToHeader[book.MetaContent.MinSpineId], 0);
        }

        public IGenericHistoryItem GetLastAppClosure(int count = 50)
        {
            var closure = GetTopHistoryList(count).Where(x => x.Type == HistoryType.AppClosure && book.MetaContent.EveryDoc.Contains(x.ObjectId)).ToList();

            // Same filter as GetLastAppClosurePosition, but returns the whole record, or null.
            if (closure.Any()) return closure.OrderByDescending(x => x.CreationDate).First();

            return null;
        }

        public IEnumerable<IHistoryItemDisplay> GetNextHistoryItems(int index, int maxCount, HistoryType scope)
        {
            // The UI index counts from the other end, so it is turned into an offset: with 30
            // items in scope, index 5 becomes 25.
            index = GetCurrentScopeHistoryCount(scope) - index;
            return GetTopHistoryList(index, maxCount, true, scope);
        }

        public IEnumerable<IHistoryItemDisplay> GetPreviousHistoryItems(int index, int maxCount, HistoryType scope)
        {
            // Same conversion as GetNextHistoryItems; only the direction passed on differs.
            index = GetCurrentScopeHistoryCount(scope) - index;
            return GetTopHistoryList(index, maxCount, false, scope);
        }

        public string GetTitlePath(int headId)
        {
            return book.MetaContent.GetTitlePath("", headId, "/", 50, "...");
        }

        public IEnumerable<IGenericHistoryItem> GetTopHistoryList(int count = 50)
        {
            return book.UserContent.GetTopHistoryList(count);
        }

        public List<IHistoryItemDisplay> GetTopHistoryList(int index, int maxCount, bool next, HistoryType scope)
        {
            // The scope total is read before index changes and is used to number the items.
            var countIndex = GetCurrentScopeHistoryCount(scope);

            if (!next)
            {
                // For previous items the window ends just before index. Index 25 with maxCount 10
                // gives diff 14, so 10 items are read from offset 14; index 5 gives diff -6, so
                // reading starts at offset 0 with only 4 items.
                var diff = index - maxCount - 1;
                index = Math.Max(0, diff);
                maxCount = Math.Min(maxCount, maxCount + diff);
            }

            var items = scope == HistoryType.None ? book.UserContent.GetTopHistoryList(index, maxCount) : book.UserContent.FetchHistoryItemsByType(scope, index, maxCount);

            var uiItems = new List<IHistoryItemDisplay>();
            foreach (var i in items)
            {
                // Each item is numbered as the scope total minus its one-based offset. With 30
                // items and a start of 14, the first item gets 15, the next 14, and so on; offset
                // 0 maps to 29.
                uiItems.Add(new HistoryItemDisplay(countIndex - (++index), i));
            }
            return uiItems;
        }

        public IHistoryItemDisplay LastHistoryItemDisplay(IGenericHistoryItem lastHistoryItem, HistoryType scope)
        {
            // Gives the number GetTopHistoryList assigns to the item at offset 0, so a just-added
            // entry lines up with a freshly fetched list.
            return new HistoryItemDisplay(GetCurrentScopeHistoryCount(scope) - 1, lastHistoryItem);
        }
    }
}
