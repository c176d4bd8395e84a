/*
 * Supplies the English text the UI uses for two lookups: a hint message for each listed
 * combination of ParseResult values, and a display label for each listed NonTermIIPairs member.
 * Each table sits in a private field that stays null until its property getter first runs. On that
 * first read, the getter builds the whole dictionary in one collection initializer, stores it, and
 * returns that same instance on every later read. The two properties share no state and can be
 * read in any order. Callers receive the cached dictionary itself rather than a copy, so any
 * change one caller makes is seen by every later reader.
 */
using RALROZA.Utility.Enums;
using System.Collections.Generic;

namespace RALROZA.Utility.Constants
{
    /// <summary>
    /// Overrides the two dictionary properties of UIConstants with literal English strings keyed by
    /// enum values. It has no constructor logic, so creating an instance builds nothing until a
    /// property is read. To change wording, edit a string in place. To cover a new state, add a key
    /// holding the exact combined value that will be looked up. A Dictionary compares the whole key
    /// value for equality, so a key never matches just because one of its flags is present.
    /// </summary>
    public class UIConstantsEN : UIConstants
    {
        /// <summary>
        /// Cache behind ParseResults; null means the table has not been built yet. Only the
        /// ParseResults getter assigns it, and nothing resets it, so once built it holds the same
        /// dictionary for the life of this instance. If building throws, no assignment happens: the
        /// field stays null and the next read tries to build again.
        /// </summary>
        private Dictionary<ParseResult, string> parseResults;
        /// <summary>
        /// Cache behind QueryLanguageTokens, following the same rule as parseResults. It is null
        /// until that property is first read, then holds the one dictionary returned from then on.
        /// It is independent of parseResults, so building one table never builds the other.
        /// </summary>
        private Dictionary<NonTermIIPairs, string> queryLanguageTokens;

        /// <summary>
        /// Maps a ParseResult value, usually several members joined with bitwise OR, to the hint
        /// shown for that parser state. Regions group the keys by search kind: plain query, field,
        /// mark (annotation), highlight, note, proximity and phrase. Outside the plain-query
        /// region, each key carries that region's WARNING_INCOMPLETE_* member, and most also carry
        /// WARNING_INCOMPLETE_FIELDING_SECTION1 or SECTION2. SECTION1 texts ask for a field name,
        /// mark type or number and offer "enter :". SECTION2 texts ask for terms and offer "enter
        /// ]", or a closing quote in the phrase region.
        /// </summary>
        public override Dictionary<ParseResult, string> ParseResults
        {
            // Builds the table on the first read and returns the cached one afterwards. There is
            // no lock. If two threads read while the field is still null, each can build its own
            // dictionary, and the field keeps whichever assignment runs last. A caller that
            // already read the field still holds the instance it got. The return statement
            // re-reads the field, so in such a race a thread may get a dictionary built by the
            // other thread. Both contain the same entries, because both come from the same literal
            // initializer.
            get
            {
                // Null is the only "not built" signal. The assignment below runs only after the
                // whole initializer has finished, so from the building thread's point of view the
                // field is either null or the complete table, never half-filled. An exception
                // during building also leaves it null, so the check passes again on the next read.
                if (parseResults == null)
                {
                    // The collection initializer calls Add once per entry, so every combined key
                    // must be distinct. If two lines OR to the same value, Add throws
                    // ArgumentException, the assignment is skipped, and every read throws again.
                    // Distinct keys may share text: SUCCESS, WHITE_SPACE and SUCCESS |
                    // WARNING_SUCCESS_IMPLIED_WILDCARD all map to "Continue typing or select a
                    // term from the list." Entry and region order does not affect lookup; regions
                    // only group entries for reading.
                    parseResults = new Dictionary<Enums.ParseResult, string>()
            {
                #region QUERY_PARSER_RESULTS
                {ParseResult.SUCCESS, "Continue typing or select a term from the list."},
                {ParseResult.SUCCESS | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD, "Continue typing or select a term from the list."},
                {ParseResult.INVALID, "There is an error with your search. Remove the last character and then select from the list or continue typing."},
                {ParseResult.INVALID_NOQUERY, "No search was entered. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_NO_SUCH_TERM, "The search is incomplete, the term entered does not exist in this IEBook. Remove the last character and then select a term from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD, "The search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Continue typing or select a term from the list."},
                {ParseResult.INVALID_INCOMLETE_BINARY, "A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_UNARY, "A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_UNEXPEXED_RPAREN, "There is an error with your search. Remove the last character and then select from the list or continue typing."},
                {ParseResult.WHITE_SPACE, "Continue typing or select a term from the list."},
                {ParseResult.WARNING_INCOMLETE_COMPLEX | ParseResult.INVALID_ONLY_LBRACE, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMLETE_COMPLEX | ParseResult.INVALID_UNRECONIZED_CMD, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.INVALID_UNRECONIZED_CMD, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.SUCCESS|ParseResult.WARNING_COMPLETED_COMPLEX, "Continue typing or select a term from the list."},
                {ParseResult.SUCCESS|ParseResult.WARNING_COMPLETED_PAREN, "Continue typing or select a term from the list."},
                {ParseResult.WARNING_INCOMLETE_PAREN|ParseResult.INVALID_NOQUERY, "The search is incomplete. Begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_COMPLETED_PAREN, "The search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.INVALID_NOQUERY, "The search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                #endregion QUERY_PARSER_RESULTS

                #region FIELD_SEARCH_PARSER_RESULTS
                {ParseResult.INVALID_UNRECONIZED_CMD | ParseResult.WARNING_INCOMPLETE_FIELD, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1 | ParseResult.INVALID_NOQUERY, "The field search is incomplete, a field name is expected. Select a field name from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The field search is incomplete, the field name entered does not exist in this IEBook. Remove the last character, and then select a field name from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The field search is incomplete, the field name entered does not exist in this IEBook, however, when applying the * wildcard, the resulting field names do exist. Select a field name from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Continue typing or select a term from the list."},
                {ParseResult.SUCCESS|ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The field search is incomplete, a field name is expected. Select a field name from the list or enter :."},
                {ParseResult.SUCCESS|ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The field search is incomplete. Select another field name from the list or enter :."},
                {ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The field search is incomplete. Begin typing a word."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.SUCCESS | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_UNARY | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The field search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The field search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_COMPLETED_PAREN | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.SUCCESS | ParseResult.WARNING_COMPLETED_PAREN|ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The field search is incomplete. Begin typing to add another term or enter ]."},
                #endregion FIELD_SEARCH_PARSER_RESULTS

                #region ANNOTATION_SEARCH_PARSER_RESULTS
                {ParseResult.INVALID_UNRECONIZED_CMD | ParseResult.WARNING_INCOMPLETE_ANNOTATION, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1 | ParseResult.INVALID_NOQUERY, "The mark search is incomplete, an annotation type is expected. Select a mark type from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The mark search is incomplete, an annotation type entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.SUCCESS| ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The mark search is incomplete, an annotation type is expected. Select an mark type from the list or enter :."},
                {ParseResult.SUCCESS| ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The mark search is incomplete. Select another mark type from the list or enter :."},
                {ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The mark search is incomplete. Begin typing a word."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Continue typing or select a term from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM |  ParseResult.WARNING_INCOMPLETE_ANNOTATION| ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.SUCCESS | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_UNARY | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The mark search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The mark search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_COMPLETED_PAREN | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The mark search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.SUCCESS | ParseResult.WARNING_COMPLETED_PAREN|ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The mark search is incomplete. Begin typing to add another term or enter ]."},
                #endregion ANNOTATION_SEARCH_PARSER_RESULTS

                #region HIGHLIGHT_SEARCH_PARSER_MESSAGES
                {ParseResult.INVALID_UNRECONIZED_CMD | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1 | ParseResult.INVALID_NOQUERY, "The highlight search is incomplete, a mark type is expected. Select a mark type from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The highlight search is incomplete, an annotation type entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.SUCCESS| ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The highlight search is incomplete, a mark type is expected. Select a mark type from the list or enter :."},
                {ParseResult.SUCCESS| ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The highlight search is incomplete. Select another mark type from the list or enter :."},
                {ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The highlight search is incomplete. Begin typing a word."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Continue typing or select a term from the list."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.SUCCESS| ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_UNARY | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The highlight search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The highlight search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_COMPLETED_PAREN | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The highlight search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.SUCCESS | ParseResult.WARNING_COMPLETED_PAREN|ParseResult.WARNING_INCOMPLETE_HIGHLIGHT | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The highlight search is incomplete. Begin typing to add another term or enter ]."},
                #endregion HIGHLIGHT_SEARCH_PARSER_MESSAGES

                #region NOTE_SEARCH_PARSER_MESSAGES
                {ParseResult.INVALID_UNRECONIZED_CMD | ParseResult.WARNING_INCOMPLETE_NOTE, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1 | ParseResult.INVALID_NOQUERY, "The note search is incomplete, a mark type is expected. Select a mark type from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The note search is incomplete, an annotation type entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.SUCCESS| ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The note search is incomplete, a mark type is expected. Select a mark type from the list or enter :."},
                {ParseResult.SUCCESS| ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The note search is incomplete. Select another mark type from the list or enter :."},
                {ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The note search is incomplete. Begin typing a word."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then continue typing or select a term from the list."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Continue typing or select a term from the list."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.SUCCESS| ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_UNARY | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The note search is incomplete. Begin typing to add another term or enter ]."},
                {ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The note search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_COMPLETED_PAREN | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The note search is incomplete. A term or complex sub-search is expected. Select a search command from the list or begin typing a word."},
                {ParseResult.SUCCESS | ParseResult.WARNING_COMPLETED_PAREN |ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The note search is incomplete. Begin typing to add another term or enter ]."},
                #endregion NOTE_SEARCH_PARSER_MESSAGES

                #region PROXIMITY_SEARCH_PARSER_MESSAGES
                {ParseResult.INVALID_UNRECONIZED_CMD |ParseResult.WARNING_INCOMPLETE_PROX, "An unrecognized search command was entered. Select a search command from the list."},
                {ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1 | ParseResult.INVALID_NOQUERY, "The proximity search is incomplete, a whole number greater than 0 is expected. Select a number from the list or type in a number."},
                {ParseResult.WARNING_INCOMPLETE_PROX |ParseResult.INVALID_NUMBER_SEPERATE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The proximity search is incomplete. Enter a whole number greater than 0 or enter :."},
                {ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The proximity search is incomplete. Begin typing a word."},
                {ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1, "The proximity search is incomplete. Enter a whole number greater than 0 or enter :."},
                {ParseResult.INVALID_NO_SUCH_TERM |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, the term you have entered does not exist in the IEBook. Remove the last character, and then select from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, the term you have entered does not exist in the IEBook, however, when applying the * wildcard, the resulting terms do exist. Select a term from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then select a term from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Select a term from the list or continue typing."},
                {ParseResult.SUCCESS |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.SUCCESS | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The proximity search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.INVALID_INSUFFENCIENT_TERMS | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete. Continue typing to add another term or enter ]."},
                {ParseResult.SUCCESS |ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete. Continue typing to add another term or enter ]."},
                {ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The proximity search is incomplete. Continue typing to add another term or enter ]."},
                {ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.WARNING_INCOMPLETE_PROX | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The proximity search is incomplete, another term is required. Begin typing to add another term."},
                #endregion PROXIMITY_SEARCH_PARSER_MESSAGES

                #region PHRASE_SEARCH_PARSER_MESSAGES
                {ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.INVALID_NOQUERY, "The phrase search is incomplete. Begin typing a word."},
                {ParseResult.INVALID_NO_SUCH_TERM |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.INVALID_INSUFFENCIENT_TERMS | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Select a term from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.INVALID_INSUFFENCIENT_TERMS | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then select a term from the list or continue typing."},
                {ParseResult.SUCCESS | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD |ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.SUCCESS |ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.INVALID_INSUFFENCIENT_TERMS |ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 |ParseResult.WHITE_SPACE, "The phrase search is incomplete, at least two words are required. Begin typing a word."},
                {ParseResult.INVALID_NO_SUCH_TERM |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, the term entered does not exist in this IEBook, however, when applying the * wildcard, the resulting terms do exist. Select a term from the list or continue typing."},
                {ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete, the term entered does not exist in this IEBook. Remove the last character, and then select a term from the list or continue typing."},
                {ParseResult.SUCCESS | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete. Continue typing to add another term or enter \"."},
                {ParseResult.SUCCESS |ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD| ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2, "The phrase search is incomplete. Continue typing to add another term or enter \"."},
                {ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.WHITE_SPACE, "The phrase search is incomplete. Continue typing to add another term or enter \"."}
                #endregion PHRASE_SEARCH_PARSER_MESSAGES
            };
                }
                // Returns the cached dictionary itself, not a copy. A lookup must match the whole
                // combined value: the indexer throws KeyNotFoundException, and TryGetValue returns
                // false, for any combination not listed, even if each of its flags appears in some
                // key. Example: SUCCESS | WARNING_INCOMPLETE_FIELD |
                // WARNING_INCOMPLETE_FIELDING_SECTION1 gives "Select another field name from the
                // list or enter :." Adding WARNING_SUCCESS_IMPLIED_WILDCARD to that value selects
                // a different entry, which says a field name is expected. In the proximity region,
                // adding INVALID_INSUFFENCIENT_TERMS switches the hint to "at least two words are
                // required".
                return parseResults;
            }
        }

        /// <summary>
        /// Maps each listed NonTermIIPairs member to its English label, for example "And" for
        /// OP_AND, "Exclusive Or" for OP_XOR and "Remove last character" for DEL. Unlike
        /// ParseResults, each key here is a single member, not an OR combination. Seventeen members
        /// are listed. Any other member has no label in this table, so the indexer throws
        /// KeyNotFoundException for it and TryGetValue returns false.
        /// </summary>
        public override Dictionary<NonTermIIPairs, string> QueryLanguageTokens
        {
            // Uses the same lazy pattern as ParseResults: build on the first read, then reuse the
            // cached instance. There is no lock, so concurrent first reads can each build a table,
            // and the field keeps whichever one was assigned last. Both tables hold identical
            // entries, so a reader gets the same labels whichever instance it receives.
            get
            {
                // Null is the only "not built" signal, and nothing ever clears the field. The
                // dictionary is therefore built once per instance, unless building throws or two
                // first reads race. After a throw, the field stays null and the next read retries.
                if (queryLanguageTokens == null)
                {
                    // Add is called once per entry, so a repeated key throws ArgumentException
                    // before the assignment. That leaves the field null and makes every later read
                    // throw as well. Labels are free text and may repeat; only keys must be
                    // unique. The table covers operators (AND, OR, XOR, NOT), search commands,
                    // punctuation tokens such as SEPERATE and RBRACE, and the editing actions DEL
                    // and REPLACE_LAST_CHAR_WITH_SPACE. CMD_NULL's label is a typing prompt rather
                    // than a command name.
                    queryLanguageTokens = new Dictionary<NonTermIIPairs, string>()
            {
                {NonTermIIPairs.OP_AND,"And"},
                {NonTermIIPairs.OP_OR, "Or"},
                {NonTermIIPairs.OP_XOR, "Exclusive Or"},
                {NonTermIIPairs.OP_NOT, "Not"},
                {NonTermIIPairs.CMD_FIELD, "Field search"},
                {NonTermIIPairs.CMD_HEADER, "Heading search"},
                {NonTermIIPairs.CMD_NOTE,"Note search"},
                {NonTermIIPairs.CMD_HIGHLIGHT, "Highlight search"},
                {NonTermIIPairs.CMD_ANNOTATION, "Mark search (Note or Highlight)"},
                {NonTermIIPairs.CMD_UNORDERED_PROX, "Unordered Proximity search"},
                {NonTermIIPairs.CMD_ORDERED_PROX, "Ordered Proximity search"},
                {NonTermIIPairs.SEPERATE, "Separator"},
                {NonTermIIPairs.RBRACE, "Close complex query"},
                {NonTermIIPairs.LITERAL, "Phrase search"},
                {NonTermIIPairs.DEL, "Remove last character"},
                {NonTermIIPairs.REPLACE_LAST_CHAR_WITH_SPACE, "Replace last character with space"},
                {NonTermIIPairs.CMD_NULL, "Begin typing to narrow down the term list"}
            };
                }
                // Returns the shared cached instance. A caller that adds, removes or changes an
                // entry changes the labels every later reader of this property sees, because the
                // getter never rebuilds a table once it is stored.
                return queryLanguageTokens;
            }
        }
    }
}
