/*
 * Request sends a query and a community flag; the response holds only a public IsValid field.
 */
using Interfaces.Views;
using RALROZA.Common;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class SearchQueryCheck
    {
        public string Query { get; set; }

        public bool IncludeCommunity { get; set; }
    }

    public class SearchQueryCheckR
    {
        public bool IsValid;
    }
}
