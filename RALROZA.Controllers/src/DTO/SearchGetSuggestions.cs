/*
 * Suggestion request sends a query and a community flag; CommunicationIndex appears in both
 * request and response, so a reply can be matched to its request. Suggestions is a public field.
 */
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class SearchGetSuggestions
    {
        public int CommunicationIndex { get; set; }
        public string Query { get; set; }
        public bool IncludeCommunity { get; set; }
    }

    public class SearchGetSuggestionsR
    {
        public int CommunicationIndex { get; set; }
        public IEnumerable<string> Suggestions;
    }
}
