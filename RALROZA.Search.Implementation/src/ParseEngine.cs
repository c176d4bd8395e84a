/*
 * The search query parser. Parse reads a query, checks it against the book (every term must match
 * at least one term of the book, field or annotation type it is looked up in; a community term may
 * match nothing) and
 * records the parse state with the ParseResult flags the query interface has messages for. It
 * also keeps, per term typed, the terms it matches (formattedTokens), so that the term being typed
 * can be completed. ProcessParseEngine runs the parsed query over the documents of a filter and
 * gives the combined token that SearchResultsManager.DoSearch turns into results.
 *
 * The query language:
 *   word          a term; * matches any run of characters and _ one character; \ escapes the next
 *                 character (so \* is a star and "\ " a space inside a name)
 *   a b, a & b    both (AND is implied between two operands)
 *   a | b         either
 *   a ^ b         one but not both
 *   !a            not; "a !b" is a but not b
 *   ( ... )       grouping
 *   "a b c"       a phrase: the words next to each other, in order
 *   [HD:q]        q in the headings
 *   [FD:names:q]  q in the fields named (names joined by | or , for any, & for all)
 *   [/:n:a b ..]  the words within n terms of each other, in any order
 *   [@:n:a b ..]  the words in this order, each within n terms of the one before
 *   [nt:types:q]  q in the user's notes of the annotation types named (* for any)
 *   [hl:types:q]  q in the text the user highlighted with those types
 *   [an:types:q]  both of the above
 *   [CMT:form:q]  q in the community submissions of form type form (0 for any)
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Utility;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Search.Interfaces;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Search.Implementation
{
    public class ParseEngine
    {
        /// <summary>
        /// The message of the ArgumentException for a query that is not valid; the search routes
        /// recognise a refused query by this text.
        /// </summary>
        public const string INVALID_QUERY_MESSAGE = "The search was not of a valid type or format.";

        private const ParseResult INVALID_FLAGS = ParseResult.INVALID | ParseResult.INVALID_NOQUERY | ParseResult.INVALID_NO_SUCH_TERM
            | ParseResult.INVALID_INCOMLETE_BINARY | ParseResult.INVALID_INCOMLETE_UNARY | ParseResult.INVALID_UNEXPEXED_RPAREN
            | ParseResult.INVALID_ONLY_LBRACE | ParseResult.INVALID_UNRECONIZED_CMD | ParseResult.INVALID_INSUFFENCIENT_TERMS
            | ParseResult.INVALID_NUMBER_SEPERATE;

        private const ParseResult INCOMPLETE_FLAGS = ParseResult.WARNING_INCOMLETE_COMPLEX | ParseResult.WARNING_INCOMLETE_PAREN
            | ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELD | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1
            | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2 | ParseResult.WARNING_INCOMPLETE_ANNOTATION | ParseResult.WARNING_INCOMPLETE_HIGHLIGHT
            | ParseResult.WARNING_INCOMPLETE_NOTE | ParseResult.WARNING_INCOMPLETE_PROX;

        private static readonly Dictionary<string, TOKENTYPE> Commands = new Dictionary<string, TOKENTYPE>(StringComparer.OrdinalIgnoreCase)
        {
            { "HD", TOKENTYPE.HEADER },
            { "FD", TOKENTYPE.FIELDED },
            { "/", TOKENTYPE.UPROX },
            { "@", TOKENTYPE.OPROX },
            { "CMT", TOKENTYPE.COMMUNITY },
            { "nt", TOKENTYPE.NOTE },
            { "hl", TOKENTYPE.HIGHLIGHT },
            { "an", TOKENTYPE.ANNOTATION },
        };

        private readonly ILogManager logger;
        private readonly IBookClass book;

        private List<Lexeme> lexemes;
        private int position;
        private int nextRangeId;
        private Node root;

        public ParseEngine(string query, ILogManager logManager, IBookClass book)
        {
            logger = logManager;
            this.book = book;
            formattedTokens = new List<IComplexToken>();
            ParseState = ParseResult.INVALID_NOQUERY;
            if (!string.IsNullOrEmpty(query))
            {
                Parse(query);
            }
        }

        /// <summary>
        /// The query last parsed.
        /// </summary>
        public string Query { get; private set; }

        /// <summary>
        /// The state of the last parse: SUCCESS with warnings when the query can run, else the
        /// flags of the first error met.
        /// </summary>
        public ParseResult ParseState { get; private set; }

        /// <summary>
        /// True when the last query parsed can run: it succeeded, and no construct is left open.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return root != null && ParseState.HasFlag(ParseResult.SUCCESS)
                    && (ParseState & (INVALID_FLAGS | INCOMPLETE_FLAGS)) == 0;
            }
        }

        /// <summary>
        /// One token per term or name of the query, in the order typed, each holding under its range
        /// id the terms it matches, then one closing token with the state of the whole query. The
        /// term still being typed (the query ends in it) holds the terms that begin with it and
        /// keeps its own state; a finished one has the state ParsedRangeLegal.
        /// </summary>
        public List<IComplexToken> formattedTokens { get; private set; }

        /// <summary>
        /// The range id of the last term or name of the query (0 when there is none).
        /// </summary>
        public int RangeId { get; private set; }

        /// <summary>
        /// Parses a query and checks its terms against the book.
        /// </summary>
        public void Parse(string query)
        {
            Query = query ?? string.Empty;
            formattedTokens = new List<IComplexToken>();
            RangeId = 0;
            nextRangeId = 0;
            root = null;
            position = 0;
            fieldTerms = null;
            requiredFieldTerms = null;

            try
            {
                lexemes = Lex(Query);
                if (!lexemes.Any(x => x.Type != TOKENTYPE.WHITESPACE))
                {
                    throw new ParseStop(ParseResult.INVALID_NOQUERY);
                }
                var node = ParseExpression(Context.Content, false);
                SkipWhitespace();
                if (!AtEnd)
                {
                    throw new ParseStop(Current.Type == TOKENTYPE.RPAREN ? ParseResult.INVALID_UNEXPEXED_RPAREN : ParseResult.INVALID);
                }
                root = node;
                var state = ParseResult.SUCCESS;
                var last = lexemes.Last();
                if (last.Type == TOKENTYPE.RPAREN) state |= ParseResult.WARNING_COMPLETED_PAREN;
                if (last.Type == TOKENTYPE.RBRACE) state |= ParseResult.WARNING_COMPLETED_COMPLEX;
                ParseState = state;
            }
            catch (ParseStop stop)
            {
                ParseState = stop.State;
            }
            catch (Exception e)
            {
                logger?.Error("The query could not be parsed: " + Query, e);
                ParseState = ParseResult.INVALID;
            }

            formattedTokens.Add(new ComplexToken(AllPieces(), ParseState));
        }

        /// <summary>
        /// Runs the parsed query over the documents of the filter (head ids; null or empty means the
        /// whole book). Item1 is the combined token, Item2 the filter it ran on.
        /// </summary>
        public Tuple<IComplexToken, HashSet<int>> ProcessParseEngine(HashSet<int> filter, CancellationToken token)
        {
            if (!IsValid)
            {
                throw new ArgumentException(INVALID_QUERY_MESSAGE);
            }
            if (filter == null || filter.Count == 0)
            {
                filter = new HashSet<int>(book.MetaContent.EveryDoc);
            }
            var result = Evaluate(root, filter, token);
            token.ThrowIfCancellationRequested();
            result.QueryTokens = AllPieces();
            result.ParseState = ParseState;
            return new Tuple<IComplexToken, HashSet<int>>(result, filter);
        }

        /// <summary>
        /// The number of documents of the filter the parsed query hits.
        /// </summary>
        public int GetHitsForQuery(HashSet<int> filter, CancellationToken token)
        {
            var processed = ProcessParseEngine(filter, token);
            var heads = HeadsOf(processed.Item1);
            heads.IntersectWith(processed.Item2);
            return heads.Count;
        }

        #region Lexer

        private enum Context { Content, Header, Field, Note, Highlight, Annotation, Community }

        private class Lexeme
        {
            public TOKENTYPE Type;
            public string Text;
            public List<IQueryToken> Pieces;
            /// <summary>For a command: whether its ':' was typed.</summary>
            public bool Opened;
        }

        private static List<Lexeme> Lex(string query)
        {
            var result = new List<Lexeme>();
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                if (c == '\\' || c == '*' || c == '_' || char.IsLetterOrDigit(c))
                {
                    result.Add(LexWord(query, ref i));
                    continue;
                }
                switch (c)
                {
                    case '"': result.Add(new Lexeme { Type = TOKENTYPE.QUOTE, Text = "\"" }); i++; break;
                    case '(': result.Add(new Lexeme { Type = TOKENTYPE.LPAREN, Text = "(" }); i++; break;
                    case ')': result.Add(new Lexeme { Type = TOKENTYPE.RPAREN, Text = ")" }); i++; break;
                    case ']': result.Add(new Lexeme { Type = TOKENTYPE.RBRACE, Text = "]" }); i++; break;
                    case ':': result.Add(new Lexeme { Type = TOKENTYPE.SEPERATE, Text = ":" }); i++; break;
                    case ',': result.Add(new Lexeme { Type = TOKENTYPE.COMMA, Text = "," }); i++; break;
                    case '|': result.Add(new Lexeme { Type = TOKENTYPE.OR, Text = "|" }); i++; break;
                    case '&': result.Add(new Lexeme { Type = TOKENTYPE.AND, Text = "&" }); i++; break;
                    case '^': result.Add(new Lexeme { Type = TOKENTYPE.XOR, Text = "^" }); i++; break;
                    case '!': result.Add(new Lexeme { Type = TOKENTYPE.NOT, Text = "!" }); i++; break;
                    case '[':
                        {
                            int start = ++i;
                            while (i < query.Length && query[i] != ':' && query[i] != ']' && query[i] != '[' && !char.IsWhiteSpace(query[i])) i++;
                            var lexeme = new Lexeme { Type = TOKENTYPE.LBRACE, Text = query.Substring(start, i - start) };
                            if (i < query.Length && query[i] == ':')
                            {
                                lexeme.Opened = true;
                                i++;
                            }
                            result.Add(lexeme);
                            break;
                        }
                    default:
                        // Whitespace and any other character separate words.
                        if (result.Count == 0 || result[result.Count - 1].Type != TOKENTYPE.WHITESPACE)
                            result.Add(new Lexeme { Type = TOKENTYPE.WHITESPACE, Text = " " });
                        i++;
                        break;
                }
            }
            return result;
        }

        private static Lexeme LexWord(string query, ref int i)
        {
            var pieces = new List<IQueryToken>();
            var literal = new System.Text.StringBuilder();
            bool escaped = false;
            int start = i;

            void FlushLiteral()
            {
                if (literal.Length == 0) return;
                pieces.Add(new QueryToken(literal.ToString(), TOKENTYPE.TERM, escaped));
                literal.Clear();
                escaped = false;
            }

            while (i < query.Length)
            {
                char c = query[i];
                if (c == '\\')
                {
                    literal.Append(c);
                    if (i + 1 < query.Length) literal.Append(query[i + 1]);
                    escaped = true;
                    i += 2;
                }
                else if (c == '*' || c == '_')
                {
                    FlushLiteral();
                    pieces.Add(new QueryToken(c.ToString(), c == '*' ? TOKENTYPE.WILDANY : TOKENTYPE.WILDONE));
                    i++;
                }
                else if (char.IsLetterOrDigit(c))
                {
                    literal.Append(c);
                    i++;
                }
                else break;
            }
            FlushLiteral();
            return new Lexeme { Type = TOKENTYPE.TERM, Text = query.Substring(start, Math.Min(i, query.Length) - start), Pieces = pieces };
        }

        private bool AtEnd => position >= lexemes.Count;

        private Lexeme Current => AtEnd ? null : lexemes[position];

        private void SkipWhitespace()
        {
            while (!AtEnd && Current.Type == TOKENTYPE.WHITESPACE) position++;
        }

        /// <summary>
        /// True when the lexeme at index is the last of the query (nothing typed after it).
        /// </summary>
        private bool IsLast(int index) => index == lexemes.Count - 1;

        private List<IQueryToken> AllPieces()
        {
            return lexemes == null ? new List<IQueryToken>() : lexemes.Where(x => x.Pieces != null).SelectMany(x => x.Pieces).ToList();
        }

        #endregion

        #region Parser

        private abstract class Node { }

        private class TermNode : Node
        {
            public int RangeId;
            public Context Context;
            public Dictionary<int, string> Matches;
        }

        private class PhraseNode : Node
        {
            public List<TermNode> Words = new List<TermNode>();
        }

        private class BinaryNode : Node
        {
            public TOKENTYPE Operator;
            public Node Left;
            public Node Right;
        }

        private class NotNode : Node
        {
            public Node Operand;
        }

        private class ProximityNode : Node
        {
            public bool Ordered;
            public int Distance;
            public List<TermNode> Words = new List<TermNode>();
        }

        private class CommandNode : Node
        {
            public TOKENTYPE Command;
            /// <summary>Field, annotation type or form type ids of the first section.</summary>
            public HashSet<int> Names = new HashSet<int>();
            public Node Query;
        }

        private class ParseStop : Exception
        {
            public ParseStop(ParseResult state) { State = state; }
            public ParseResult State { get; }
        }

        /// <summary>
        /// expression := xor ('|' xor)*, and so on down to primary. Inside a command or a paren the
        /// expression ends at ']' or ')'.
        /// </summary>
        private Node ParseExpression(Context context, bool nested)
        {
            var left = ParseXor(context, nested);
            while (true)
            {
                SkipWhitespace();
                if (AtEnd || Current.Type != TOKENTYPE.OR) return left;
                position++;
                var right = ParseOperand(context, nested, ParseXor, ParseResult.INVALID_INCOMLETE_BINARY);
                left = new BinaryNode { Operator = TOKENTYPE.OR, Left = left, Right = right };
            }
        }

        private Node ParseXor(Context context, bool nested)
        {
            var left = ParseAnd(context, nested);
            while (true)
            {
                SkipWhitespace();
                if (AtEnd || Current.Type != TOKENTYPE.XOR) return left;
                position++;
                var right = ParseOperand(context, nested, ParseAnd, ParseResult.INVALID_INCOMLETE_BINARY);
                left = new BinaryNode { Operator = TOKENTYPE.XOR, Left = left, Right = right };
            }
        }

        private Node ParseAnd(Context context, bool nested)
        {
            var left = ParseUnary(context, nested);
            while (true)
            {
                SkipWhitespace();
                if (AtEnd) return left;
                if (Current.Type == TOKENTYPE.AND)
                {
                    position++;
                    var right = ParseOperand(context, nested, ParseUnary, ParseResult.INVALID_INCOMLETE_BINARY);
                    left = new BinaryNode { Operator = TOKENTYPE.AND, Left = left, Right = right };
                }
                else if (StartsOperand(Current))
                {
                    var right = ParseUnary(context, nested);
                    left = new BinaryNode { Operator = TOKENTYPE.AND, Left = left, Right = right };
                }
                else return left;
            }
        }

        private static bool StartsOperand(Lexeme lexeme)
        {
            return lexeme.Type == TOKENTYPE.TERM || lexeme.Type == TOKENTYPE.QUOTE || lexeme.Type == TOKENTYPE.LPAREN
                || lexeme.Type == TOKENTYPE.LBRACE || lexeme.Type == TOKENTYPE.NOT;
        }

        /// <summary>
        /// The operand after an operator: the query must not end, nor close, before it.
        /// </summary>
        private Node ParseOperand(Context context, bool nested, Func<Context, bool, Node> parse, ParseResult missing)
        {
            SkipWhitespace();
            if (AtEnd || !StartsOperand(Current))
            {
                throw new ParseStop(missing);
            }
            return parse(context, nested);
        }

        private Node ParseUnary(Context context, bool nested)
        {
            SkipWhitespace();
            if (!AtEnd && Current.Type == TOKENTYPE.NOT)
            {
                position++;
                return new NotNode { Operand = ParseOperand(context, nested, ParseUnary, ParseResult.INVALID_INCOMLETE_UNARY) };
            }
            return ParsePrimary(context, nested);
        }

        private Node ParsePrimary(Context context, bool nested)
        {
            SkipWhitespace();
            if (AtEnd) throw new ParseStop(ParseResult.INVALID_NOQUERY);
            var lexeme = Current;
            switch (lexeme.Type)
            {
                case TOKENTYPE.TERM:
                    position++;
                    return ResolveTerm(position - 1, context, ParseResult.NONE);
                case TOKENTYPE.QUOTE:
                    position++;
                    return ParsePhrase(context);
                case TOKENTYPE.LPAREN:
                    {
                        position++;
                        SkipWhitespace();
                        if (AtEnd) throw new ParseStop(ParseResult.WARNING_INCOMLETE_PAREN | ParseResult.INVALID_NOQUERY);
                        Node inner;
                        try
                        {
                            inner = ParseExpression(context, true);
                        }
                        catch (ParseStop stop)
                        {
                            // Still inside the open paren when the query stopped.
                            throw new ParseStop(stop.State | (stop.State.HasFlag(ParseResult.INVALID_NOQUERY) || stop.State.HasFlag(ParseResult.INVALID_INCOMLETE_BINARY) ? ParseResult.WARNING_INCOMLETE_PAREN : ParseResult.NONE));
                        }
                        SkipWhitespace();
                        if (AtEnd) throw new ParseStop(ParseResult.SUCCESS | ParseResult.WARNING_INCOMLETE_PAREN);
                        if (Current.Type != TOKENTYPE.RPAREN) throw new ParseStop(ParseResult.INVALID);
                        position++;
                        return inner;
                    }
                case TOKENTYPE.LBRACE:
                    if (context != Context.Content) throw new ParseStop(ParseResult.INVALID_UNRECONIZED_CMD);
                    position++;
                    return ParseCommand(lexeme);
                case TOKENTYPE.RPAREN:
                    throw new ParseStop(nested ? ParseResult.INVALID_NOQUERY : ParseResult.INVALID_UNEXPEXED_RPAREN);
                default:
                    throw new ParseStop(ParseResult.INVALID);
            }
        }

        /// <summary>
        /// "a b c": words only, up to the closing quote.
        /// </summary>
        private Node ParsePhrase(Context context)
        {
            const ParseResult open = ParseResult.WARNING_INCOMLETE_PHRASE | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2;
            var phrase = new PhraseNode();
            while (true)
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    if (phrase.Words.Count == 0) throw new ParseStop(open | ParseResult.INVALID_NOQUERY);
                    var state = ParseResult.SUCCESS | open;
                    if (phrase.Words.Count < 2) state |= ParseResult.INVALID_INSUFFENCIENT_TERMS;
                    if (lexemes.Last().Type == TOKENTYPE.WHITESPACE) state = (state & ~ParseResult.SUCCESS) | ParseResult.WHITE_SPACE;
                    throw new ParseStop(state);
                }
                if (Current.Type == TOKENTYPE.QUOTE)
                {
                    position++;
                    if (phrase.Words.Count == 0) throw new ParseStop(ParseResult.INVALID_NOQUERY);
                    return phrase.Words.Count == 1 ? phrase.Words[0] : phrase;
                }
                if (Current.Type != TOKENTYPE.TERM) throw new ParseStop(ParseResult.INVALID | open);
                position++;
                phrase.Words.Add(ResolveTerm(position - 1, context,
                    open | (phrase.Words.Count == 0 ? ParseResult.INVALID_INSUFFENCIENT_TERMS : ParseResult.NONE)));
            }
        }

        private Node ParseCommand(Lexeme lexeme)
        {
            if (!Commands.TryGetValue(lexeme.Text, out var command))
            {
                bool partial = !lexeme.Opened && Commands.Keys.Any(x => x.StartsWith(lexeme.Text, StringComparison.OrdinalIgnoreCase));
                throw new ParseStop(ParseResult.WARNING_INCOMLETE_COMPLEX
                    | (partial ? ParseResult.INVALID_ONLY_LBRACE : ParseResult.INVALID_UNRECONIZED_CMD));
            }
            if (!lexeme.Opened)
            {
                throw new ParseStop(ParseResult.WARNING_INCOMLETE_COMPLEX | ParseResult.INVALID_ONLY_LBRACE);
            }

            var incomplete = IncompleteFlag(command);
            var node = new CommandNode { Command = command };
            int distance = 0;
            if (command != TOKENTYPE.HEADER)
            {
                try
                {
                    if (command == TOKENTYPE.UPROX || command == TOKENTYPE.OPROX)
                        distance = ParseDistance();
                    else
                        node.Names = ParseNames(command);
                }
                catch (ParseStop stop)
                {
                    throw new ParseStop(stop.State | incomplete | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION1);
                }
            }

            try
            {
                var context = ContextOf(command);
                if (context == Context.Field)
                {
                    fieldTerms = book.MetaContent.GetTermsForField(node.Names) ?? new HashSet<int>();
                }
                SkipWhitespace();
                if (AtEnd) throw new ParseStop(ParseResult.INVALID_NOQUERY);
                if (command == TOKENTYPE.UPROX || command == TOKENTYPE.OPROX)
                {
                    var proximity = new ProximityNode { Ordered = command == TOKENTYPE.OPROX, Distance = distance };
                    while (true)
                    {
                        SkipWhitespace();
                        if (AtEnd)
                        {
                            var state = ParseResult.SUCCESS;
                            if (proximity.Words.Count < 2) state |= ParseResult.INVALID_INSUFFENCIENT_TERMS;
                            if (lexemes.Last().Type == TOKENTYPE.WHITESPACE) state = (state & ~ParseResult.SUCCESS) | ParseResult.WHITE_SPACE;
                            throw new ParseStop(state);
                        }
                        if (Current.Type == TOKENTYPE.RBRACE)
                        {
                            if (proximity.Words.Count < 2) throw new ParseStop(ParseResult.INVALID_INSUFFENCIENT_TERMS);
                            break;
                        }
                        if (Current.Type != TOKENTYPE.TERM) throw new ParseStop(ParseResult.INVALID);
                        position++;
                        proximity.Words.Add(ResolveTerm(position - 1, Context.Content,
                            proximity.Words.Count == 0 ? ParseResult.INVALID_INSUFFENCIENT_TERMS : ParseResult.NONE));
                    }
                    node.Query = proximity;
                }
                else
                {
                    node.Query = ParseExpression(context, true);
                    SkipWhitespace();
                    if (AtEnd)
                    {
                        var state = ParseResult.SUCCESS;
                        if (lexemes.Last().Type == TOKENTYPE.WHITESPACE) state = ParseResult.WHITE_SPACE;
                        throw new ParseStop(state);
                    }
                    if (Current.Type != TOKENTYPE.RBRACE) throw new ParseStop(ParseResult.INVALID);
                }
                position++;
            }
            catch (ParseStop stop)
            {
                throw new ParseStop(stop.State | incomplete | ParseResult.WARNING_INCOMPLETE_FIELDING_SECTION2);
            }
            finally
            {
                fieldTerms = null;
                requiredFieldTerms = null;
            }
            return node;
        }

        /// <summary>
        /// The terms of the fields named in the field command being parsed; terms in it are looked
        /// up among these only.
        /// </summary>
        private HashSet<int> fieldTerms;

        private static ParseResult IncompleteFlag(TOKENTYPE command)
        {
            switch (command)
            {
                case TOKENTYPE.FIELDED: return ParseResult.WARNING_INCOMPLETE_FIELD;
                case TOKENTYPE.NOTE: return ParseResult.WARNING_INCOMPLETE_NOTE;
                case TOKENTYPE.HIGHLIGHT: return ParseResult.WARNING_INCOMPLETE_HIGHLIGHT;
                case TOKENTYPE.ANNOTATION: return ParseResult.WARNING_INCOMPLETE_ANNOTATION;
                case TOKENTYPE.UPROX:
                case TOKENTYPE.OPROX: return ParseResult.WARNING_INCOMPLETE_PROX;
                default: return ParseResult.WARNING_INCOMLETE_COMPLEX;
            }
        }

        private static Context ContextOf(TOKENTYPE command)
        {
            switch (command)
            {
                case TOKENTYPE.HEADER: return Context.Header;
                case TOKENTYPE.FIELDED: return Context.Field;
                case TOKENTYPE.NOTE: return Context.Note;
                case TOKENTYPE.HIGHLIGHT: return Context.Highlight;
                case TOKENTYPE.ANNOTATION: return Context.Annotation;
                case TOKENTYPE.COMMUNITY: return Context.Community;
                default: return Context.Content;
            }
        }

        /// <summary>
        /// The number before the ':' of a proximity command.
        /// </summary>
        private int ParseDistance()
        {
            SkipWhitespace();
            if (AtEnd) throw new ParseStop(ParseResult.INVALID_NOQUERY);
            if (Current.Type != TOKENTYPE.TERM || !int.TryParse(Current.Text, out var distance) || distance <= 0)
            {
                throw new ParseStop(ParseResult.INVALID_NUMBER_SEPERATE);
            }
            position++;
            SkipWhitespace();
            if (AtEnd) throw new ParseStop(ParseResult.NONE);
            if (Current.Type != TOKENTYPE.SEPERATE) throw new ParseStop(ParseResult.INVALID_NUMBER_SEPERATE);
            position++;
            return distance;
        }

        /// <summary>
        /// The names before the ':' of a field, annotation or community command, joined by | or ,
        /// (any of them) or &amp; (all of them: only for fields, where the terms of all the fields
        /// are then required).
        /// </summary>
        private HashSet<int> ParseNames(TOKENTYPE command)
        {
            var ids = new HashSet<int>();
            HashSet<int> allTerms = null;
            bool expectName = true;
            while (true)
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    if (ids.Count == 0) throw new ParseStop(ParseResult.INVALID_NOQUERY);
                    throw new ParseStop(expectName ? ParseResult.INVALID_NOQUERY : ParseResult.SUCCESS);
                }
                var lexeme = Current;
                if (expectName)
                {
                    if (lexeme.Type != TOKENTYPE.TERM) throw new ParseStop(ParseResult.INVALID_UNRECONIZED_CMD);
                    position++;
                    var name = ResolveName(position - 1, command);
                    if (command == TOKENTYPE.FIELDED && allTerms != null)
                    {
                        allTerms.IntersectWith(book.MetaContent.GetTermsForField(new HashSet<int>(name)));
                    }
                    ids.UnionWith(name);
                    expectName = false;
                    continue;
                }
                switch (lexeme.Type)
                {
                    case TOKENTYPE.OR:
                    case TOKENTYPE.COMMA:
                        position++;
                        expectName = true;
                        break;
                    case TOKENTYPE.AND:
                        position++;
                        if (command == TOKENTYPE.FIELDED && allTerms == null)
                        {
                            allTerms = book.MetaContent.GetTermsForField(ids);
                        }
                        expectName = true;
                        break;
                    case TOKENTYPE.SEPERATE:
                        position++;
                        if (allTerms != null) requiredFieldTerms = allTerms;
                        return ids;
                    default:
                        throw new ParseStop(ParseResult.INVALID_UNRECONIZED_CMD);
                }
            }
        }

        /// <summary>
        /// Set when fields were joined by &amp;: the terms common to all of them.
        /// </summary>
        private HashSet<int> requiredFieldTerms;

        /// <summary>
        /// Looks a name of a command's first section up: field names, annotation type names, or the
        /// community form type number.
        /// </summary>
        private HashSet<int> ResolveName(int index, TOKENTYPE command)
        {
            var lexeme = lexemes[index];
            Func<IList<IQueryToken>, IEnumerable<IIntValuePair>> lookup;
            switch (command)
            {
                case TOKENTYPE.FIELDED:
                    lookup = x => book.MetaContent.ResolveFieldTermList(x);
                    break;
                case TOKENTYPE.NOTE:
                    lookup = x => book.MetaUserContent?.ResolveNoteTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case TOKENTYPE.HIGHLIGHT:
                    lookup = x => book.MetaUserContent?.ResolveHighlightTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case TOKENTYPE.ANNOTATION:
                    lookup = x => book.MetaUserContent == null ? Enumerable.Empty<IIntValuePair>()
                        : book.MetaUserContent.ResolveNoteTermList(x).Concat(book.MetaUserContent.ResolveHighlightTermList(x));
                    break;
                default:
                    lookup = x => book.Community?.ResolveSubmissionTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
            }
            return new HashSet<int>(Resolve(index, lookup, ParseResult.NONE).Keys);
        }

        /// <summary>
        /// Looks a term up in the index of its context.
        /// </summary>
        private TermNode ResolveTerm(int index, Context context, ParseResult extraState)
        {
            Func<IList<IQueryToken>, IEnumerable<IIntValuePair>> lookup;
            switch (context)
            {
                case Context.Note:
                    lookup = x => book.MetaUserContent?.ResolveNoteTermTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case Context.Highlight:
                    lookup = x => book.MetaUserContent?.ResolveHighlightTermTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case Context.Annotation:
                    lookup = x => book.MetaUserContent?.ResolveAnnotationTermTermList(x) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case Context.Community:
                    lookup = x => book.Community?.ResolveCommunityTermTermList(x.ToList()) ?? Enumerable.Empty<IIntValuePair>();
                    break;
                case Context.Field:
                    var allowed = requiredFieldTerms ?? fieldTerms ?? new HashSet<int>();
                    lookup = x => book.MetaContent.ResolveTermTermList(x).Where(y => allowed.Contains(y.Id));
                    break;
                default:
                    lookup = x => book.MetaContent.ResolveTermTermList(x);
                    break;
            }
            var node = new TermNode { Context = context };
            // The community index holds only what others submitted: a word it lacks finds nothing there
            // but leaves the query valid ("q | [CMT:0:q]" is how the search routes add the community).
            node.Matches = Resolve(index, lookup, extraState, context == Context.Community);
            node.RangeId = nextRangeId;
            return node;
        }

        /// <summary>
        /// Runs a lookup for the word at index and records its formatted token. A word the query
        /// ends in also gets the words that begin with it, for completion; when only those exist
        /// the state tells so (the wildcard is implied). A word nothing matches stops the parse,
        /// unless mayBeEmpty (a word looked up in the community index).
        /// </summary>
        private Dictionary<int, string> Resolve(int index, Func<IList<IQueryToken>, IEnumerable<IIntValuePair>> lookup, ParseResult extraState, bool mayBeEmpty = false)
        {
            var lexeme = lexemes[index];
            var rangeId = ++nextRangeId;
            RangeId = rangeId;

            var matches = ToDictionary(lookup(lexeme.Pieces));
            var related = matches;
            var state = ParseResult.SUCCESS;
            bool typing = IsLast(index);
            if (typing && ((QueryToken)lexeme.Pieces.Last()).Type != TOKENTYPE.WILDANY)
            {
                var prefix = new List<IQueryToken>(lexeme.Pieces) { new QueryToken("*", TOKENTYPE.WILDANY) };
                related = ToDictionary(lookup(prefix));
                if (matches.Count == 0 && related.Count > 0)
                {
                    state = ParseResult.INVALID_NO_SUCH_TERM | ParseResult.WARNING_SUCCESS_IMPLIED_WILDCARD;
                }
            }
            if (matches.Count == 0 && state == ParseResult.SUCCESS)
            {
                state = ParseResult.INVALID_NO_SUCH_TERM;
            }

            var formatted = new ComplexToken(lexeme.Pieces, typing ? state : ParseResult.ParsedRangeLegal);
            formatted.RelatedTermsForRangeGrouping[rangeId] = related;
            formatted.Terms.UnionWith(matches.Keys);
            formattedTokens.Add(formatted);

            if (matches.Count == 0 && !mayBeEmpty)
            {
                throw new ParseStop(state | extraState);
            }
            return matches;
        }

        private static Dictionary<int, string> ToDictionary(IEnumerable<IIntValuePair> pairs)
        {
            var result = new Dictionary<int, string>();
            foreach (var pair in pairs)
            {
                if (!result.ContainsKey(pair.Id)) result.Add(pair.Id, pair.Value);
            }
            return result;
        }

        #endregion

        #region Evaluation

        private IComplexToken Evaluate(Node node, HashSet<int> filter, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            switch (node)
            {
                case TermNode term:
                    return EvaluateTerm(term, filter);
                case PhraseNode phrase:
                    return EvaluateSequence(phrase.Words, filter, 1, true);
                case ProximityNode proximity:
                    return EvaluateSequence(proximity.Words, filter, proximity.Distance, proximity.Ordered);
                case NotNode not:
                    {
                        var all = new ComplexToken { HitDocs = new HashSet<int>(filter) };
                        return Combine(TOKENTYPE.NOT, all, Evaluate(not.Operand, filter, token));
                    }
                case BinaryNode binary:
                    {
                        var left = Evaluate(binary.Left, filter, token);
                        if (binary.Operator == TOKENTYPE.AND && binary.Right is NotNode rightNot)
                        {
                            return Combine(TOKENTYPE.NOT, left, Evaluate(rightNot.Operand, filter, token));
                        }
                        return Combine(binary.Operator, left, Evaluate(binary.Right, filter, token));
                    }
                case CommandNode command:
                    return EvaluateCommand(command, filter, token);
                default:
                    return new ComplexToken();
            }
        }

        /// <summary>
        /// The head ids a token hits: its hit documents and the headers it has ranges or scores for.
        /// </summary>
        private static HashSet<int> HeadsOf(IComplexToken token)
        {
            var heads = new HashSet<int>(token.HitDocs ?? new HashSet<int>());
            foreach (var headers in token.RangesByRangeGroupingThenHeaders.Values)
            {
                heads.UnionWith(headers.Where(x => x.Value != null && x.Value.Count > 0).Select(x => x.Key));
            }
            heads.UnionWith(token.ScoreDataByHeader.Keys);
            return heads;
        }

        /// <summary>
        /// Combines two tokens document by document. ComplexToken combines by the headers its
        /// ranges are kept under, so every hit header of each side (also one hit only as a
        /// document, by a heading, note or submission) is first given a place in range group 0.
        /// </summary>
        private IComplexToken Combine(TOKENTYPE op, IComplexToken left, IComplexToken right)
        {
            var leftHeads = HeadsOf(left);
            var rightHeads = HeadsOf(right);
            Normalize(left, leftHeads);
            Normalize(right, rightHeads);
            switch (op)
            {
                case TOKENTYPE.OR:
                    leftHeads.UnionWith(rightHeads);
                    left.MergeWith(right, book);
                    break;
                case TOKENTYPE.NOT:
                    leftHeads.ExceptWith(rightHeads);
                    left.ExceptWith(right, book);
                    break;
                case TOKENTYPE.XOR:
                    {
                        var both = new HashSet<int>(leftHeads);
                        both.IntersectWith(rightHeads);
                        var common = new ComplexToken();
                        Normalize(common, both);
                        leftHeads.UnionWith(rightHeads);
                        leftHeads.ExceptWith(both);
                        left.MergeWith(right, book);
                        left.ExceptWith(common, book);
                        break;
                    }
                default:
                    leftHeads.IntersectWith(rightHeads);
                    left.IntersectWith(right, book);
                    break;
            }
            left.IsCommunity |= right.IsCommunity && op != TOKENTYPE.NOT;
            left.HitDocs = leftHeads;
            return left;
        }

        private static void Normalize(IComplexToken token, HashSet<int> heads)
        {
            var kept = new HashSet<int>();
            foreach (var headers in token.RangesByRangeGroupingThenHeaders.Values) kept.UnionWith(headers.Keys);
            if (!token.RangesByRangeGroupingThenHeaders.ContainsKey(0))
            {
                token.RangesByRangeGroupingThenHeaders.Add(0, new Dictionary<int, List<IHitConnectorRange>>());
            }
            foreach (var head in heads.Where(x => !kept.Contains(x)))
            {
                token.RangesByRangeGroupingThenHeaders[0].Add(head, new List<IHitConnectorRange>());
            }
        }

        /// <summary>
        /// Every occurrence of the term's matches in the filter's documents: one hit range over the
        /// word in the term's range group, with its position and a score per header.
        /// </summary>
        private IComplexToken EvaluateTerm(TermNode term, HashSet<int> filter)
        {
            switch (term.Context)
            {
                case Context.Header:
                    return EvaluateHeading(term, filter);
                case Context.Note:
                case Context.Highlight:
                case Context.Annotation:
                case Context.Community:
                    // Reached only through EvaluateCommand, which knows the first section.
                    return new ComplexToken();
            }
            var result = NewTermToken(term);
            if (result.Terms.Count == 0 || filter.Count == 0) return result;

            foreach (var head in book.MetaContent.GetAllDocOccurencesWithin(result.Terms, filter).GroupBy(x => x.HeadId))
            {
                var ranges = head.Select(x => (IHitConnectorRange)new HitConnectorRange(new Position(x.Position, 0),
                    new Position(x.Position, term.Matches[x.TermId]?.Length ?? 0), HitConnectorType.Annotation)).ToList();
                AddHits(result, term.RangeId, head.Key, ranges, head.Select(x => x.Position));
            }
            return result;
        }

        private static ComplexToken NewTermToken(TermNode term)
        {
            var result = new ComplexToken();
            result.Terms.UnionWith(term.Matches.Keys);
            result.RelatedTermsForRangeGrouping[term.RangeId] = new Dictionary<int, string>(term.Matches);
            return result;
        }

        private static void AddHits(IComplexToken result, int rangeId, int headId, List<IHitConnectorRange> ranges, IEnumerable<int> positions)
        {
            if (!result.RangesByRangeGroupingThenHeaders.ContainsKey(rangeId))
            {
                result.RangesByRangeGroupingThenHeaders.Add(rangeId, new Dictionary<int, List<IHitConnectorRange>>());
            }
            result.RangesByRangeGroupingThenHeaders[rangeId][headId] = ranges;
            result.HitDocs.Add(headId);
            result.AddPositionInHeader(headId, positions.Distinct().ToList());
            result.SetHeaderScore(headId, ranges.Count, ranges.Count);
        }

        /// <summary>
        /// The headers of the filter whose titles hold the term.
        /// </summary>
        private IComplexToken EvaluateHeading(TermNode term, HashSet<int> filter)
        {
            var result = new ComplexToken();
            result.RelatedTermsForRangeGrouping[term.RangeId] = new Dictionary<int, string>(term.Matches);
            var counts = new Dictionary<int, int>();
            foreach (var termId in term.Matches.Keys)
            {
                foreach (var head in book.MetaContent.GetTitlesForTerm(termId).Where(filter.Contains))
                {
                    counts[head] = counts.TryGetValue(head, out var count) ? count + 1 : 1;
                }
            }
            foreach (var pair in counts)
            {
                result.HitDocs.Add(pair.Key);
                result.SetHeaderScore(pair.Key, pair.Value, pair.Value);
            }
            return result;
        }

        /// <summary>
        /// Words that follow each other in a header: in order and each within distance terms of the
        /// one before (ordered; a phrase is ordered with distance 1), or all within distance terms of
        /// the first word's occurrence (unordered). Each match is one hit range from the first word
        /// to the last.
        /// </summary>
        private IComplexToken EvaluateSequence(List<TermNode> words, HashSet<int> filter, int distance, bool ordered)
        {
            var result = new ComplexToken();
            var rangeId = words[0].RangeId;
            var allTerms = new HashSet<int>();
            foreach (var word in words)
            {
                allTerms.UnionWith(word.Matches.Keys);
                result.RelatedTermsForRangeGrouping[word.RangeId] = new Dictionary<int, string>(word.Matches);
            }
            result.Terms.UnionWith(allTerms);
            if (filter.Count == 0) return result;

            foreach (var head in book.MetaContent.GetAllDocOccurencesWithin(allTerms, filter).GroupBy(x => x.HeadId))
            {
                // For each word, the positions in this header where one of its terms stands.
                var occurrences = head.ToList();
                var positions = words.Select(w => new SortedSet<int>(occurrences.Where(o => w.Matches.ContainsKey(o.TermId)).Select(o => o.Position))).ToList();
                if (positions.Any(p => p.Count == 0)) continue;
                var lengths = occurrences.GroupBy(x => x.Position).ToDictionary(x => x.Key, x => x.Max(o => words.Select(w => w.Matches.TryGetValue(o.TermId, out var v) ? v?.Length ?? 0 : 0).Max()));

                var ranges = new List<IHitConnectorRange>();
                var starts = new List<int>();
                foreach (var start in positions[0])
                {
                    int first = start, last = start;
                    bool found = true;
                    if (ordered)
                    {
                        int previous = start;
                        for (int w = 1; w < words.Count && found; w++)
                        {
                            var next = positions[w].GetViewBetween(previous + 1, previous + distance);
                            if (next.Count == 0) found = false;
                            else previous = next.Min;
                        }
                        last = previous;
                    }
                    else
                    {
                        for (int w = 1; w < words.Count && found; w++)
                        {
                            var near = positions[w].GetViewBetween(start - distance, start + distance);
                            var other = near.Where(p => p != start).ToList();
                            if (other.Count == 0) found = false;
                            else
                            {
                                var nearest = other.OrderBy(p => Math.Abs(p - start)).First();
                                first = Math.Min(first, nearest);
                                last = Math.Max(last, nearest);
                            }
                        }
                    }
                    if (!found) continue;
                    ranges.Add(new HitConnectorRange(new Position(first, 0), new Position(last, lengths.TryGetValue(last, out var length) ? length : 0), HitConnectorType.Annotation));
                    starts.Add(first);
                }
                if (ranges.Count > 0) AddHits(result, rangeId, head.Key, ranges, starts);
            }
            return result;
        }

        private IComplexToken EvaluateCommand(CommandNode command, HashSet<int> filter, CancellationToken token)
        {
            switch (command.Command)
            {
                case TOKENTYPE.FIELDED:
                    {
                        // The terms were looked up among the fields' terms; the hits are further kept
                        // to the documents the fields mark, when the book marks any.
                        var fieldDocs = book.MetaContent.GetRelatedHighlights(command.Names);
                        var docs = fieldDocs.Count > 0 ? new HashSet<int>(filter.Where(fieldDocs.ContainsKey)) : filter;
                        return Evaluate(command.Query, docs, token);
                    }
                case TOKENTYPE.NOTE:
                case TOKENTYPE.HIGHLIGHT:
                case TOKENTYPE.ANNOTATION:
                case TOKENTYPE.COMMUNITY:
                    return EvaluateUserQuery(command, command.Query, filter, token);
                default:
                    return Evaluate(command.Query, filter, token);
            }
        }

        /// <summary>
        /// The query of a note, highlight, mark or community command: operators combine the hits
        /// of its terms as anywhere else.
        /// </summary>
        private IComplexToken EvaluateUserQuery(CommandNode command, Node node, HashSet<int> filter, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            switch (node)
            {
                case TermNode term:
                    return EvaluateUserTerm(command, term.Matches, term.RangeId, filter);
                case PhraseNode phrase:
                    {
                        // A phrase in a note or submission: all its words in it.
                        IComplexToken result = null;
                        foreach (var word in phrase.Words)
                        {
                            var hits = EvaluateUserTerm(command, word.Matches, word.RangeId, filter);
                            result = result == null ? hits : Combine(TOKENTYPE.AND, result, hits);
                        }
                        return result ?? new ComplexToken();
                    }
                case NotNode not:
                    return Combine(TOKENTYPE.NOT, new ComplexToken { HitDocs = new HashSet<int>(filter) }, EvaluateUserQuery(command, not.Operand, filter, token));
                case BinaryNode binary:
                    {
                        var left = EvaluateUserQuery(command, binary.Left, filter, token);
                        if (binary.Operator == TOKENTYPE.AND && binary.Right is NotNode rightNot)
                            return Combine(TOKENTYPE.NOT, left, EvaluateUserQuery(command, rightNot.Operand, filter, token));
                        return Combine(binary.Operator, left, EvaluateUserQuery(command, binary.Right, filter, token));
                    }
                default:
                    return new ComplexToken();
            }
        }

        private IComplexToken EvaluateUserTerm(CommandNode command, Dictionary<int, string> matches, int rangeId, HashSet<int> filter)
        {
            var result = new ComplexToken();
            result.RelatedTermsForRangeGrouping[rangeId] = new Dictionary<int, string>(matches);
            var termIds = new HashSet<int>(matches.Keys);
            if (filter.Count == 0 || termIds.Count == 0) return result;

            if (command.Command == TOKENTYPE.COMMUNITY)
            {
                result.IsCommunity = true;
                if (book.Community == null) return result;
                foreach (var submission in book.Community.GetAllSubmissionDocOccurrences(command.Names, termIds, filter))
                {
                    if (filter.Contains(submission.DocumentId)) result.HitDocs.Add(submission.DocumentId);
                }
                return result;
            }
            if (book.MetaUserContent == null || command.Names.Count == 0) return result;

            if (command.Command.HasFlag(TOKENTYPE.NOTE))
            {
                foreach (var note in book.MetaUserContent.GetAllNoteDocOccurences(command.Names, termIds, filter))
                {
                    var content = note.Content ?? new int[0];
                    var hitIndexes = Enumerable.Range(0, content.Length).Where(i => termIds.Contains(content[i])).ToList();
                    result.HitDocs.Add(note.DocumentId);
                    result.AddNoteInHeader(note.DocumentId, note.AnnotationId, note.AnchorTerm, content, hitIndexes);
                }
            }
            if (command.Command.HasFlag(TOKENTYPE.HIGHLIGHT))
            {
                // The occurrences of the terms inside text highlighted with the types named.
                var highlighted = book.MetaUserContent.ResolveHighlightRelationships(command.Names, filter)
                    .GroupBy(x => x.DocId).ToDictionary(x => x.Key, x => x.ToList());
                if (highlighted.Count > 0)
                {
                    result.Terms.UnionWith(termIds);
                    foreach (var head in book.MetaContent.GetAllDocOccurencesWithin(termIds, highlighted.Keys).GroupBy(x => x.HeadId))
                    {
                        var inside = head.Where(x => highlighted[x.HeadId].Any(r => Covers(r, x.Position))).ToList();
                        if (inside.Count == 0) continue;
                        var ranges = inside.Select(x => (IHitConnectorRange)new HitConnectorRange(new Position(x.Position, 0),
                            new Position(x.Position, matches.TryGetValue(x.TermId, out var value) ? value?.Length ?? 0 : 0), HitConnectorType.Annotation)).ToList();
                        AddHits(result, rangeId, head.Key, ranges, inside.Select(x => x.Position));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Whether a range covers a term position; an absolute start or end is open on that side.
        /// </summary>
        private static bool Covers(IRange range, int termIndex)
        {
            bool afterStart = range.Start == null || range.Start.TermIndex < 0 || range.Start.TermIndex <= termIndex;
            bool beforeEnd = range.End == null || range.End.TermIndex < 0 || range.End.TermIndex >= termIndex;
            return afterStart && beforeEnd;
        }

        #endregion
    }
}
