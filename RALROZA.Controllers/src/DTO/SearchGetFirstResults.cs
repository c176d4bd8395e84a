/*
 * Request picks a SearchSorting; the response returns the first results as a sequence of
 * ISearchHeader.
 */
using System.Collections.Generic;
using Interfaces.Views;
using RALROZA.Common;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class SearchGetFirstResults
    {
        public SearchSorting SearchSorting { get; set; }
    }

    public class SearchGetFirstResultsR
    {
        public IEnumerable<ISearchHeader> Results { get; set; }
    }
}
