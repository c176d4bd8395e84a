using System.Collections.Generic;
using System.Linq;
using Interfaces.Views;
using RALROZA.Search.Implementation;
using RALROZA.Utility.Enums;

namespace RALROZA.Model.sqlitenet.Search
{
    /// <summary>
    /// One search result as the result list shows it: its place in the list, the header (or form
    /// submission) it points to, rank, relevancy (0 to 1), hit term count, title, path, excerpts and
    /// how many hits the excerpts leave out. IsFirst and IsLast compare the index with the first and
    /// last index of the whole result list.
    /// </summary>
    public class SearchHeader : ISearchHeader
    {
        public int Index { get; set; }

        public int ItemId { get; set; }

        public int Rank { get; set; }

        public double Relevancy { get; set; }

        public int HitTermCount { get; set; }

        public string Title { get; set; }

        public string Path { get; set; }

        public IEnumerable<ContentExcerpt> Excerpts { get; set; }

        public int MoreCount { get; set; }

        public bool IsFirst { get; set; }

        public bool IsLast { get; set; }

        public SearchHeaderType HeaderType { get; set; }

        public SearchHeader(int index, int itemId, int rank, double relevancy, int hitTermCount, string title, string path,
            IEnumerable<ContentExcerpt> excerpts, int moreCount, int firstIndex, int lastIndex)
            : this(index, itemId, rank, relevancy, hitTermCount, title, path, excerpts, moreCount, firstIndex, lastIndex, SearchHeaderType.Header) { }

        public SearchHeader(int index, int itemId, int rank, double relevancy, int hitTermCount, string title, string path,
            IEnumerable<ContentExcerpt> excerpts, int moreCount, int firstIndex, int lastIndex, SearchHeaderType headerType)
        {
            Index = index;
            ItemId = itemId;
            Rank = rank;
            Relevancy = relevancy;
            HitTermCount = hitTermCount;
            Title = title;
            Path = path;
            Excerpts = excerpts?.ToList() ?? new List<ContentExcerpt>();
            MoreCount = moreCount;
            IsFirst = index == firstIndex;
            IsLast = index == lastIndex;
            HeaderType = headerType;
        }
    }
}
