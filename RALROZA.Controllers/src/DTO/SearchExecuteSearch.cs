/*
 * Search request sends a query, a filter of integer ids and a community flag, and gets back a
 * string SearchId. SearchExecuteSocketResponse groups extended headers, a TOC map and user form
 * submission results. ResultsObdevexMessage extends ObdevexMessage with a SearchSorting.
 */
using RALROZA.Common;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using System.Collections.Generic;
using SearchHeader = RALROZA.Model.sqlitenet.Search.SearchHeader;
using Interfaces.Views;
using RALROZA.Model.sqlitenet.MetaContent;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.sqlitenet.Community;

namespace RALROZA.Controllers.DTO
{
    public class SearchExecuteSearch
    {
        public string Query { get; set; }

        public IEnumerable<int> Filter { get; set; }

        public bool IncludeCommunity { get; set; }
    }

    public class SearchExecuteSearchR
    {
        public string SearchId { get; set; }
    }

    public class SearchExecuteSocketResponse
    {
        public IEnumerable<IExtendedHeader> Results { get; set; }
        /// <summary>
        /// Dictionary keys are ints, so at most one header can be stored per key; adding a second
        /// header under the same key replaces the first or throws, depending on how it is added.
        /// </summary>
        public Dictionary<int,IExtendedHeader> TocResults { get; set; }
        public IEnumerable<IUserFormSubmissionViewModel> UserFormSubmissionResults { get; set; }
    }

    public class ResultsObdevexMessage : ObdevexMessage
    {
        public SearchSorting SearchSorting { get; set; }
    }
}
