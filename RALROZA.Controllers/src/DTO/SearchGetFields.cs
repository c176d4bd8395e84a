/*
 * Empty request; the response returns formatted search fields and formatted search forms.
 */
using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Presenters.Default;

namespace RALROZA.Controllers.DTO
{
    public class SearchGetFields
    {
    }

    public class SearchGetFieldsR
    {
        public IEnumerable<FormattedSearchField> Fields { get; set; }
        public IEnumerable<FormattedSearchForm> Forms { get; set; }
    }
}
