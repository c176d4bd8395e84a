/*
 * Request lists selected version ids and a query string; the response returns a socket id, and
 * MultiSearchMessage pairs one version id with its result count.
 */
using RALROZA.Common;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class LibraryMultiSearch
    {
        public IEnumerable<int> SelectedVersions { get; set; }

        public string SearchQuery { get; set; }
    }

    public class LibraryMultiSearchR
    {
        public string MultiSearchSocketId { get; set; }
    }

    public class MultiSearchMessage
    {
        public int VersionId { get; set; }

        public int ResultCount { get; set; }
    }
}
