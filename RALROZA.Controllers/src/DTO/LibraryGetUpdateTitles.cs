/*
 * Request for the first available titles takes a LibrarySorting and a reversed flag as public
 * fields; the response returns library cells and product cells, and AvailableTitlesObdevexMessage
 * adds the same two sort settings to an ObdevexMessage.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class LibraryGetFirstAvailableTitles
    {
        public LibrarySorting CurrentSort;
        public bool IsReversed;
    }

    public class LibraryGetFirstAvailableTitlesR
    {
        public IEnumerable<RALROZA.Model.Interfaces.Configuration.ILibraryCell> Cells { get; set; }
        /// <summary>
        /// The global:: prefix makes lookup start at the root namespace, so a nested namespace
        /// named Interfaces cannot capture this name.
        /// </summary>
        public IEnumerable<global::Interfaces.Model.Configuration.ILibraryProductCell> Products { get; set; }

    }

    public class AvailableTitlesObdevexMessage : ObdevexMessage
    {
        public bool IsReversed { get; set; }

        public LibrarySorting CurrentSort { get; set; }
    }
}
