using System;


namespace Utility.Constants
{
    /// <summary>
    /// Represents a structure of constants that describe common search engines.
    /// </summary>
    public class SearchEngineQueries
    {
        #region Public Methods

        /// <summary>
        /// Returns the appropriate search engine query.
        /// </summary>
        /// <param name="searchEngineEnum">This is a search engines enum(int).</param>
        /// <param name="query">This is a string representing a search engine query.</param>
        /// <returns>a string containing the full query.</returns>
        public static String GetSearchEngineQuery(Int32 searchEngineEnum, String query)
        {
            switch (searchEngineEnum)
            {
                case (int)RALROZA.Utility.Enums.SearchEngines.Google:
                    return "www.google.com/search?q=" + query;
                case (int)RALROZA.Utility.Enums.SearchEngines.Bing:
                    return "www.bing.com/search?q=" + query;
                case (int)RALROZA.Utility.Enums.SearchEngines.Yahoo:
                    return "search.yahoo.com/search?p=" + query;
                case (int)RALROZA.Utility.Enums.SearchEngines.Wikipedia:
                    return "wikipedia.org/wiki/" + query;
                default:
                    return query;
            }
        }

        #endregion
    }
}
