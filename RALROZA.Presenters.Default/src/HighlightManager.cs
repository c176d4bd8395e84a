/*
 * Merges overlapping text ranges into consecutive highlight zones, then uses word positions to
 * apply them to HTML-like markup, to pull out the text a range covers, or to cut plain text into
 * highlighted and plain excerpts. Markup is read by wrapping the fragment in a synthetic root
 * element and streaming it through an XmlReader. Every path counts words with the same regex: a
 * numeric or named entity reference, or a run of letters, digits and accented Latin letters. A
 * Position's TermIndex picks a word, and its TermCharacterIndex picks a character offset inside
 * that word. ApplyHighlights passes three pieces of shared state by ref into TextHandler and
 * ReadOnlyElementHandler: the zone currently open, a queue of pending zones and a running word
 * count. That queue is consumed from the front as the count reaches each zone's start, so zones
 * are expected in start order, which is the order GenerateHighlightZones builds them in.
 */
using RALROZA.Common;
using static RALROZA.Interfaces.Service;
using Interfaces.Model.Community;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Presenters.Interfaces;
using RALROZA.Search.Implementation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Every member is static, and each call builds its own readers, regexes and buffers, so
    /// nothing is kept between calls.
    /// </summary>
    public class HighlightManager
    {
        /// <summary>
        /// Elements whose whole subtree is copied as one block and wrapped in a single zone's
        /// formatting, instead of being highlighted word by word; matched case-insensitively.
        /// </summary>
        private static string[] ReadOnlyElements = new string[] { "svg", "math" };
        /// <summary>
        /// Elements that ElementFinish writes in self-closing form when they are empty. The lookup
        /// uses the default comparer, so it matches exact lower-case names only.
        /// </summary>
        private static string[] HtmlVoidElements = new string[] { "area", "base", "basefont", "br", "col", "hr", "img", "input", "isindex", "link", "meta", "param", "embed", "source", "track", "wbr" };
        /// <summary>
        /// Name of the wrapper element put around the content so that a fragment with several
        /// top-level nodes parses as one document; the start and end tag handlers skip it, so it
        /// never reaches the output.
        /// </summary>
        private const string ROOT = "R00T";
        private const string SPACE = " ";
        /// <summary>
        /// Building blocks of the word regex, which is written out inline where it is used: a
        /// numbered entity reference, a named entity reference, or a run of ASCII letters, digits
        /// and Latin-1/Latin Extended letters (the two excluded code points are skipped by the
        /// split ranges).
        /// </summary>
        private const string patternWord = @"[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+";
        private const string patternNamedEnt = @"[a-z][a-z\d\.\-_]*";
        /// <summary>
        /// Used by the extraction path to replace named entity references found inside text values
        /// before words are counted. It has no IgnoreCase, so only names starting with a lower-case
        /// letter match.
        /// </summary>
        private const string patternNamedEntRef = @"(&[a-z][a-z\d\.\-_]*;)";
        private const string patternNumberedEnt = @"#x?[a-fA-F\d]+";
        private const string patternNumberedEntRef = @"(&#x?[a-fA-F\d]+;)";

        #region  public static IEnumerable<IHighlightZone> GenerateHighlightZones(IEnumerable<IRange> ranges)

        /// <summary>
        /// Splits the input ranges into non-overlapping zones, ordered by start, where each zone
        /// has Merge called with every range that covers it. The ranges are handled as Clone()
        /// results, sorted by descending start. Each new range therefore starts at or before every
        /// zone already built, so insertion always begins at index 0. An empty input yields an
        /// empty sequence. Any exception is logged and rethrown wrapped in a new Exception.
        /// </summary>
        public static IEnumerable<IHighlightZone> GenerateHighlightZones(IEnumerable<IRange> ranges)
        {
            if (ranges.OfType<IRelationalGlobalNoteRange>().Any())
            {
                Console.WriteLine("test");
            }
            List<IHighlightZone> zones = new List<IHighlightZone>();
            // With no ranges the empty list is returned without entering the try block.
            if (ranges.Count() > 0)
            {
                try
                {
                    // The query is copied into a List before iteration, so sorting and cloning
                    // happen once, up front.
                    foreach (IRange range in new List<IRange>(
                        (
                             from r in ranges
                             orderby r.Start descending
                             select r
                            ).Select(r => r.Clone() as IRange)
                        )
                    )
                    {
                        // A missing start or end is widened to the absolute document start or end,
                        // so an open-ended range covers the rest of the text on that side.
                        if (range.Start == null)
                            range.Start = Position.AbsoluteStart.Clone();
                        if (range.End == null)
                            range.End = Position.AbsoluteEnd.Clone();

                        // The first range (the one with the latest start) seeds the list with a
                        // zone spanning exactly its own extent.
                        if (zones.Count == 0)
                        {
                            HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), range.End.Clone());
                            newHL.Merge(range);

                            zones.Insert(0, newHL);
                        }
                        else
                            InsertHighlightZones(range, zones, 0);
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged before rethrowing, so the original exception is recorded
                    // even if a caller swallows the wrapper.
                    Log.Error("Error occurred in Highlight zones", ex);
                    throw new Exception("Error occurred in Highlight zones", ex);
                }
            }
            return zones.AsEnumerable<IHighlightZone>();
        }

        /// <summary>
        /// Fits one range into the ordered zone list, starting at zones[index], so that zones never
        /// overlap. When the range reaches past the zone it is comparing against, the range's Start
        /// is moved forward to that zone's end or start. The method then recurses with index + 1,
        /// so one range may touch several zones. Zones and the range are changed in place. Reaching
        /// the absolute end is tested by TermIndex alone, not by full CompareTo.
        /// </summary>
        private static void InsertHighlightZones(IRange range, List<IHighlightZone> zones, int index)
        {
            // Case 1: the zone and the range share a start. The sub-branches split on where each
            // of them ends.
            if (zones[index].Start.CompareTo(range.Start) == 0)
            {
                //HL Zone starts like range
                if (zones[index].End.TermIndex == Position.AbsoluteEnd.TermIndex)
                {
                    //HL Zone ends at the end
                    HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), range.End.Clone());
                    // The new front zone gets the data of both the range and the zone, because it
                    // is covered by both.
                    newHL.Merge(range);
                    newHL.Merge(zones[index]);
                    // The existing zone is cut back to begin where the new one ends; only
                    // TermIndex and TermCharacterIndex are copied, and its Start object is
                    // mutated.
                    zones[index].Start.TermIndex = newHL.End.TermIndex; zones[index].Start.TermCharacterIndex = newHL.End.TermCharacterIndex;
                    // Inserting at index keeps the list ordered: the shorter, doubly covered piece
                    // comes first, followed by the remainder of the old zone.
                    zones.Insert(index, newHL);
                }
                else if (range.End.TermIndex == Position.AbsoluteEnd.TermIndex)
                {
                    //Range ends at the end
                    if (index == 0)
                        zones[index].Merge(range);
                    else
                    {
                        // At index 0 the zone is merged in place. Elsewhere it is replaced by a
                        // freshly built zone with the same extent that merges both the range and
                        // the old zone.
                        HtmlHighlightZone newHL = new HtmlHighlightZone(zones[index].Start.Clone(), zones[index].End.Clone());
                        newHL.Merge(range);
                        newHL.Merge(zones[index]); zones[index] = newHL;
                    }
                    // The part of the range already covered by this zone is consumed: the range
                    // now begins where the zone ends.
                    range.Start.TermIndex = zones[index].End.TermIndex; range.Start.TermCharacterIndex = zones[index].End.TermCharacterIndex;

                    // The leftover range is compared against the next zone, or, when there is
                    // none, appended as a new trailing zone.
                    if (index < zones.Count - 1)
                        InsertHighlightZones(range, zones, index + 1);
                    else
                    {
                        // Unlike the other branches, this zone is built on the range's own Start
                        // and End objects rather than on clones.
                        HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start, range.End);
                        newHL.Merge(range);
                        zones.Add(newHL);
                    }
                }
                else if (zones[index].End.CompareTo(range.End) > 0)
                {
                    //HL Zone ends after range
                    HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), range.End.Clone());
                    newHL.Merge(range);
                    newHL.Merge(zones[index]);
                    zones[index].Start.TermIndex = newHL.End.TermIndex; zones[index].Start.TermCharacterIndex = newHL.End.TermCharacterIndex;
                    zones.Insert(index, newHL);
                }
                else if (zones[index].End.CompareTo(range.End) < 0)
                {
                    //HL Zone ends before range
                    if (index == 0)
                        zones[index].Merge(range);
                    else
                    {
                        HtmlHighlightZone newHL = new HtmlHighlightZone(zones[index].Start.Clone(), zones[index].End.Clone());
                        newHL.Merge(range);
                        newHL.Merge(zones[index]); zones[index] = newHL;
                    }
                    range.Start.TermIndex = zones[index].End.TermIndex; range.Start.TermCharacterIndex = zones[index].End.TermCharacterIndex;

                    if (index < zones.Count - 1)
                        InsertHighlightZones(range, zones, index + 1);
                    else
                    {
                        HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start, range.End);
                        newHL.Merge(range);
                        zones.Add(newHL);
                    }
                }
                else if (zones[index].End.CompareTo(range.End) == 0)
                {
                    //HL Zone ends with range
                    if (index == 0)
                        zones[index].Merge(range);
                    else
                    {
                        HtmlHighlightZone newHL = new HtmlHighlightZone(zones[index].Start.Clone(), zones[index].End.Clone());
                        newHL.Merge(range);
                        newHL.Merge(zones[index]); zones[index] = newHL;
                    }
                }
            }
            else if (zones[index].Start.CompareTo(range.Start) > 0)
            {
                //HL Zone starts after Range
                if (range.End.TermIndex == Position.AbsoluteEnd.TermIndex)
                {
                    HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), zones[index].Start.Clone());
                    newHL.Merge(range); range.Start.TermIndex = zones[index].Start.TermIndex; range.Start.TermCharacterIndex = zones[index].Start.TermCharacterIndex;
                    zones.Insert(index, newHL);
                    InsertHighlightZones(range, zones, index + 1);
                }
                else if (zones[index].Start.CompareTo(range.End) < 0)
                {
                    HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), zones[index].Start.Clone());
                    newHL.Merge(range); range.Start.TermIndex = zones[index].Start.TermIndex; range.Start.TermCharacterIndex = zones[index].Start.TermCharacterIndex;
                    zones.Insert(index, newHL);
                    InsertHighlightZones(range, zones, index + 1);
                }
                else if (zones[index].Start.CompareTo(range.End) >= 0)
                {
                    HtmlHighlightZone newHL = new HtmlHighlightZone(range.Start.Clone(), range.End.Clone());
                    newHL.Merge(range);
                    zones.Insert(index, newHL);
                }
            }
        }

        #endregion

        #region public static string ExtractHighlightContent(string content, IRange highlightRange, int maxTermCount, bool greedy = false)

        /// <summary>
        /// Returns the text of content from highlightRange's start to its end, capped at
        /// maxTermCount words, with all tags dropped. Only text, whitespace and entity output is
        /// kept, and runs of spaces are collapsed. Content that is empty or only whitespace, a null
        /// range, or a count of zero or less gives an empty string. Missing start or end positions
        /// are filled in on the caller's range object itself. Parse or other errors are logged and
        /// turned into an empty string.
        /// </summary>
        public static string ExtractHighlightContent(string content, IRange highlightRange, int maxTermCount, bool greedy = false)
        {
            if (string.IsNullOrEmpty(content.Trim()))
                return string.Empty;
            if (highlightRange == null)
                return string.Empty;
            if (maxTermCount <= 0)
                return string.Empty;
            if (highlightRange.Start == null)
                highlightRange.Start = Position.AbsoluteStart.Clone();
            if (highlightRange.End == null)
                highlightRange.End = Position.AbsoluteEnd.Clone();
            try
            {
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                {
                    // The wrapper root lets a fragment such as "a <b>b</b> c" parse as a single
                    // document.
                    string text = "<" + ROOT + ">" + content + "</" + ROOT + ">";
                    using (XmlTextReader xReader = new XmlTextReader(new StringReader(text)))
                    {
                        // With namespaces off, prefixed names such as o:p parse without
                        // declarations. ExpandCharEntities expands character references, while
                        // general entity references arrive as EntityReference nodes, which the
                        // switch below handles.
                        xReader.Namespaces = false;
                        xReader.EntityHandling = EntityHandling.ExpandCharEntities;

                        // The XmlTextReader is wrapped so that comments and processing
                        // instructions never reach the node loop. Auto conformance lets the
                        // wrapper accept both document and fragment input.
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.ValidationType = ValidationType.None;
                        settings.CheckCharacters = true;
                        settings.CloseInput = true;
                        settings.ConformanceLevel = ConformanceLevel.Auto;
                        settings.IgnoreComments = true;
                        settings.IgnoreProcessingInstructions = true;

                        XmlReader filteredReader = XmlReader.Create(xReader, settings);
                        ExtractHighlightContent(filteredReader, sw, highlightRange, maxTermCount, greedy);

                        xReader.Close();
                    }
                    sw.Close();
                }
                // Separating spaces added between text nodes can double up with spaces already in
                // the text. Collapsing them makes "a  b" come out as "a b".
                return Regex.Replace(sb.ToString(), @" +", " ");
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to apply Highlights with Reader/Writer due to {0}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Streams the nodes and counts words across all text nodes in document order. termCount is
        /// the index of the next word to be seen, and extractedTermCount is the number of words
        /// already written. Text node handling is delegated to ExtractHighlightContentTextHandler,
        /// which shares both counters and the last character written through ref parameters.
        /// </summary>
        static void ExtractHighlightContent(XmlReader xReader, TextWriter writer, IRange range, int maxTermCount, bool greedy)
        {
            Regex regexWords = new Regex(@"(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)|[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            Regex regexEntRef = new Regex(patternNamedEntRef, RegexOptions.Multiline | RegexOptions.Compiled);

            int termCount = 0;
            int extractedTermCount = 0;
            // The last character sent to the writer, or null before anything is written. It
            // decides whether a separating space is needed before the next text node's words.
            string lastCharWritten = null;
            while (xReader.Read())
            {
                // Stop once enough words are written, or once the count has passed the range end
                // (unless that end is the open absolute end).
                if (extractedTermCount >= maxTermCount)
                    break;
                if (termCount > range.End.TermIndex && range.End.CompareTo(Position.AbsoluteEnd) != 0)
                    break;
                switch (xReader.NodeType)
                {
                    case XmlNodeType.Text:
                        string textReplaceNamedEnt = regexEntRef.Replace(xReader.Value, HtmlNamedEntityReplaceHandler);
                        var thisMatches = regexWords.Matches(textReplaceNamedEnt);

                        // A text node is processed only if its words reach the start word.
                        // Otherwise its words are just counted. For example, with termCount 3, a
                        // node of 4 words and a start at word 9, the check 3+4 >= 9 fails and
                        // termCount becomes 7.
                        if (termCount + thisMatches.Count >= range.Start.TermIndex || range.Start.TermIndex == Position.AbsoluteStart.TermIndex)
                        {
                            // A node without words, such as bare punctuation, is written only when
                            // the count is already strictly past the start word and not beyond the
                            // end.
                            if (thisMatches.Count == 0)
                            {
                                if (termCount > range.Start.TermIndex && (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex))
                                {
                                    if (extractedTermCount < maxTermCount)
                                    {
                                        writer.Write(textReplaceNamedEnt);
                                        if (textReplaceNamedEnt.Length > 0)
                                        {
                                            lastCharWritten = (textReplaceNamedEnt[textReplaceNamedEnt.Length - 1]).ToString();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ExtractHighlightContentTextHandler(
                                    textReplaceNamedEnt,
                                    writer,
                                    range,
                                    thisMatches,
                                    maxTermCount,
                                    greedy,
                                    ref termCount,
                                    ref extractedTermCount,
                                    ref lastCharWritten
                                );
                            }
                        }
                        else
                            termCount += thisMatches.Count;
                        break;
                    // Whitespace-only nodes pass through under the same inside-range test as
                    // wordless text.
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        if (termCount > range.Start.TermIndex && (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex) && extractedTermCount < maxTermCount)
                            writer.Write(xReader.Value);
                        break;
                    // Entity reference nodes are resolved through the named entity table. Unknown
                    // names are written back as &name;.
                    case XmlNodeType.EntityReference:
                        if (termCount > range.Start.TermIndex && (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex) && extractedTermCount < maxTermCount)
                            writer.Write(HtmlNamedEntityReferenceReplaceHandler(xReader.Name));
                        break;
                    default:
                        break;
                }
            }
        }

        #region static void ExtractHighlightContentTextHandler

        /// <summary>
        /// Copies the part of one text node that falls inside the range. A StringReader walks the
        /// text, first reading the gap before each word match and then the match itself. readWidth
        /// tracks how far into the text the reader is, so gaps can be computed from match indexes.
        /// The start word is written from Start.TermCharacterIndex onward, and the end word up to
        /// End.TermCharacterIndex. Each word written increments extractedTermCount.
        /// </summary>
        static void ExtractHighlightContentTextHandler(string text, TextWriter writer, IRange range, MatchCollection thisMatches, int maxTermCount, bool greedy, ref int termCount, ref int extractedTermCount, ref string lastCharWritten)
        {
            int readWidth = 0;
            int read = 0;
            // One fixed 4096-char buffer is reused for every read in this call.
            char[] readBuffer = new char[0x1000];
            // When this node continues an extraction that is already inside the range, a single
            // space separates it from the previous output, unless that output already ended in a
            // space.
            if (termCount > range.Start.TermIndex)
            {
                if (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex)
                {
                    if (lastCharWritten != null && lastCharWritten != " ")
                    {
                        writer.Write(SPACE);
                        lastCharWritten = SPACE;
                    }
                }
            }
            using (StringReader sReader = new StringReader(text))
            {
                for (int i = 0; i < thisMatches.Count; i++)
                {
                    int readCharacters = 0;
                    // Reads the gap between the previous position and this match. A negative
                    // length is clamped to 0. The gap is written only when the count is strictly
                    // inside the range.
                    read = sReader.Read(readBuffer, 0, (thisMatches[i].Index - readWidth) < 0 ? 0 : (thisMatches[i].Index - readWidth));
                    if (read > 0)
                    {
                        readWidth += read;
                        if (termCount > range.Start.TermIndex && (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex))
                        {
                            if (extractedTermCount < maxTermCount)
                            {
                                writer.Write(readBuffer, 0, read);
                                lastCharWritten = (readBuffer[read - 1]).ToString();
                            }
                        }
                    }
                    // End word, when it is not also the start word: only its first
                    // End.TermCharacterIndex characters are written. For example, an offset of 9
                    // in "highlighting" writes "highlight".
                    if (range.End.TermIndex == termCount && range.Start.TermIndex != termCount)
                    {
                        read = sReader.Read(readBuffer, 0, (range.End.TermCharacterIndex) < 0 ? 0 : (range.End.TermCharacterIndex));
                        if (read > 0)
                        {
                            readWidth += read; readCharacters += read;
                            writer.Write(readBuffer, 0, read);
                            lastCharWritten = (readBuffer[read - 1]).ToString();
                        }
                        extractedTermCount++;
                    }
                    else if (range.Start.TermIndex == termCount)
                    {
                        // Start word: the characters before Start.TermCharacterIndex are read and
                        // thrown away. readCharacters records how much of this word has already
                        // been consumed.
                        if (range.Start.TermCharacterIndex > readCharacters)
                        {
                            read = sReader.Read(readBuffer, 0, (range.Start.TermCharacterIndex - readCharacters) < 0 ? 0 : (range.Start.TermCharacterIndex - readCharacters));
                            readWidth += read; readCharacters += read;
                        }
                        // Greedy mode scans backward from the match through the original text and
                        // writes the run of non-word characters that sit directly before it. For
                        // example, for text "(Hello" with the match at index 1, "(" is written
                        // before the word.
                        if (greedy)
                        {
                            using (StringReader greedyReader = new StringReader(text))
                            {
                                int indx = thisMatches[i].Index;
                                char[] readOpeningBuffer = new char[indx];
                                int start = greedyReader.Read(readOpeningBuffer, 0, indx) - 1;
                                string greedyContent = string.Empty;
                                while (start >= 0 && Regex.Match(readOpeningBuffer[start].ToString(), @"\W", RegexOptions.CultureInvariant).Success)
                                {
                                    greedyContent = readOpeningBuffer[start].ToString() + greedyContent;
                                    start--;
                                }
                                writer.Write(greedyContent);
                            }
                        }

                        // Start and end in the same word write only the slice between the two
                        // offsets. For example, offsets 2 and 5 in "example" skip "ex" and write
                        // "amp".
                        if (range.End.TermIndex == termCount)
                        {
                            read = sReader.Read(readBuffer, 0, (range.End.TermCharacterIndex - readCharacters) < 0 ? 0 : (range.End.TermCharacterIndex - readCharacters));
                            if (read > 0)
                            {
                                readWidth += read; readCharacters += read;
                                writer.Write(readBuffer, 0, read);
                                lastCharWritten = (readBuffer[read - 1]).ToString();
                            }
                            extractedTermCount++;
                        }
                        else
                        {
                            // Otherwise the start word is written from its start offset to its
                            // last character.
                            read = sReader.Read(readBuffer, 0, (thisMatches[i].Length - readCharacters) < 0 ? 0 : (thisMatches[i].Length - readCharacters));
                            if (read > 0)
                            {
                                readWidth += read; readCharacters += read;
                                writer.Write(readBuffer, 0, read);
                                lastCharWritten = (readBuffer[read - 1]).ToString();
                            }
                            extractedTermCount++;
                        }
                    }
                    else if (termCount > range.Start.TermIndex && (termCount < range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex))
                    {
                        read = sReader.Read(readBuffer, 0, thisMatches[i].Length);
                        if (read > 0)
                        {
                            readWidth += read; readCharacters += read;
                            writer.Write(readBuffer, 0, read);
                            lastCharWritten = (readBuffer[read - 1]).ToString();
                        }
                        extractedTermCount++;
                    }

                    // The counter moves past this match whether or not it was written, which keeps
                    // termCount aligned with global word positions.
                    termCount++;
                    if (extractedTermCount >= maxTermCount)
                        break;
                    else if (termCount > range.End.TermIndex && range.End.TermIndex != Position.AbsoluteEnd.TermIndex)
                        break;
                }
                // Text after the last word handled is written only if the count is still inside
                // the range, for example trailing punctuation in the middle of the range.
                if (termCount > range.Start.TermIndex && (termCount <= range.End.TermIndex || range.End.TermIndex == Position.AbsoluteEnd.TermIndex))
                {
                    if (extractedTermCount < maxTermCount)
                    {
                        read = sReader.Read(readBuffer, 0, (text.Length - readWidth) < 0 ? 0 : (text.Length - readWidth));
                        if (read > 0)
                        {
                            readWidth += read;
                            writer.Write(readBuffer, 0, read);
                            lastCharWritten = (readBuffer[read - 1]).ToString();
                        }
                    }
                }
                // Greedy mode then appends following non-word characters one at a time, such as
                // closing punctuation, stopping at the first word character or at the end of the
                // text.
                if (greedy)
                {
                    while (true)
                    {
                        read = sReader.Read(readBuffer, 0, 1);
                        if (read == 0 || !Regex.Match(readBuffer[0].ToString(), @"\W", RegexOptions.CultureInvariant).Success)
                            break;
                        readWidth += 1;
                        writer.Write(readBuffer, 0, 1);
                        lastCharWritten = (readBuffer[0]).ToString();
                    }
                }
                sReader.Close();
            }
        }
        #endregion
        #endregion

        #region public static string ApplyHighlightZones(string content, IEnumerable<RALROZA.Presenters.Interfaces.IHighlightZone> zones)

        /// <summary>
        /// Rewrites content with each zone's formatting written around the words it covers. Links
        /// whose href refers to a number in navOrPopHit also get a HIT class. Content that is empty
        /// or only whitespace is returned unchanged. So is content when there are neither zones nor
        /// hit numbers. Unlike ExtractHighlightContent there is no try/catch here, so XML parse
        /// errors reach the caller.
        /// </summary>
        public static string ApplyHighlightZones(string content, IEnumerable<IHighlightZone> zones, HashSet<int> navOrPopHit = null)
        {
            if (string.IsNullOrEmpty(content.Trim()))
                return content;
            // The nested ifs return early only when both the zones and the hit set are empty. Hit
            // numbers alone still force a full rewrite so that links can be marked.
            if (zones == null || !zones.Any())
                if (navOrPopHit == null || navOrPopHit.Count == 0)
                    return content;
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            // Same root wrapping and reader setup as ExtractHighlightContent, so word counts from
            // both paths are taken over the same node stream.
            string text = "<" + ROOT + ">" + content + "</" + ROOT + ">";
            XmlTextReader xReader = new XmlTextReader(new StringReader(text));

            xReader.Namespaces = false;
            xReader.EntityHandling = EntityHandling.ExpandCharEntities;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.None;
            settings.CheckCharacters = true;
            settings.CloseInput = true;
            settings.ConformanceLevel = ConformanceLevel.Auto;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;

            XmlReader filteredReader = XmlReader.Create(xReader, settings);

            ApplyHighlights(filteredReader, sw, zones, navOrPopHit);

            xReader.Close();
            sw.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Main node loop for applying zones. active is the zone whose formatting is currently
        /// open. The queue holds the zones not yet reached, in order. currentWordCount counts the
        /// non-entity words seen so far, both in text nodes and in read-only blocks. All three are
        /// shared by ref with TextHandler and ReadOnlyElementHandler.
        /// </summary>
        static void ApplyHighlights(XmlReader xReader, TextWriter writer, IEnumerable<IHighlightZone> highlights, HashSet<int> navOrPopHit)
        {
            Queue<IHighlightZone> queue = new Queue<IHighlightZone>(highlights);
            Regex regexWords = new Regex(@"(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)|[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            // Matches <, > and any & that does not begin a numeric or named entity reference, so
            // text is escaped again for output while references already present stay intact. For
            // example, "a & b &amp; c" becomes "a &amp; b &amp; c".
            Regex regexEncodeChars = new Regex(@"[<>]|&(?!(#x?[a-fA-F\d]+;)|([a-z][a-z\d\.\-_]*;))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            // Used to tell entity reference matches apart from real words, so that references are
            // copied but never counted.
            Regex regexEntRef = new Regex(@"^(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

            IHighlightZone active = null;
            int currentWordCount = 0;

            // A first zone beginning at the absolute start gets an empty start/end formatting pair
            // written before any content. It stays in the queue, so TextHandler still opens it on
            // the first text node.
            if (highlights.Count() > 0)
                if (highlights.First().Start.Equals(Position.AbsoluteStart))
                {
                    highlights.First().WriteStartFormatting(writer);
                    highlights.First().WriteEndFormatting(writer);
                }

            // Nesting depth of script elements. While it is positive, text is written unchanged
            // and not counted, so script code never shifts word positions.
            int scriptNodeCount = 0;
            while (xReader.Read())
            {
                switch (xReader.NodeType)
                {
                    case XmlNodeType.Text:
                        string text = regexEncodeChars.Replace(xReader.Value, HtmlEncodeReplaceHandler);
                        // Fast path: with no zone open and none pending, text is only escaped and
                        // copied.
                        if ((active == null && queue.Count == 0) || scriptNodeCount > 0)
                            writer.Write(text);
                        else
                            TextHandler(text, writer, ref active, queue, regexWords, ref currentWordCount, regexEntRef);
                        break;
                    case XmlNodeType.Element:
                        if (xReader.Name.ToLower() == "script")
                            scriptNodeCount++;
                        // svg and math subtrees are consumed whole by their handler, so their
                        // inner nodes never reach this loop's switch.
                        if (ReadOnlyElements.Contains(xReader.Name, StringComparer.OrdinalIgnoreCase))
                            ReadOnlyElementHandler(xReader, writer, ref active, queue, regexWords, ref currentWordCount, regexEntRef);
                        else
                            ElementStartHandler(xReader, writer, navOrPopHit);
                        break;
                    case XmlNodeType.EndElement:
                        if (xReader.LocalName.ToLower() == "script")
                            scriptNodeCount--;
                        ElementEndHandler(xReader, writer);
                        break;
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        WhitespaceHandler(xReader, writer, active);
                        break;
                    case XmlNodeType.EntityReference:
                        EntityReferenceHandler(xReader, writer, active);
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.Entity:
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    default:
                        break;
                }
            }
            // A zone still open at the end that runs to the absolute end gets an empty start/end
            // formatting pair after the last content.
            if (active != null && active.End.Equals(Position.AbsoluteEnd))
            {
                active.WriteStartFormatting(writer);
                active.WriteEndFormatting(writer);
            }
        }

        /// <summary>
        /// Copies a whole svg or math subtree into a buffer, counting its non-entity words. It then
        /// writes the buffer as one block inside a single zone's formatting, preceded by an empty
        /// roanchor span. Every queued zone that starts within the block's words is dequeued and
        /// merged into a chain, so one formatting pair stands for all of them. After the block, the
        /// counters and active are updated as if each word had been passed normally.
        /// </summary>
        static void ReadOnlyElementHandler(XmlReader xReader, TextWriter writer, ref IHighlightZone active, Queue<IHighlightZone> queue, Regex regexWords, ref int currentWordCount, Regex regexEntRef)
        {
            Regex regexEncodeChars = new Regex(@"[<>]|&(?!(#x?[a-fA-F\d]+;)|([a-z][a-z\d\.\-_]*;))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

            int totalWords = 0;

            XmlReader subXReader = xReader.ReadSubtree();
            using (StringWriter sw = new StringWriter(new StringBuilder()))
            {
                while (subXReader.Read())
                {
                    switch (subXReader.NodeType)
                    {
                        case XmlNodeType.Text:
                            string text = regexEncodeChars.Replace(subXReader.Value, HtmlEncodeReplaceHandler);
                            foreach (Match match in regexWords.Matches(text))
                            {
                                if (!regexEntRef.IsMatch(match.Value))
                                    totalWords++;
                            }
                            sw.Write(text);
                            break;
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            WhitespaceHandler(subXReader, sw, null);
                            break;
                        case XmlNodeType.Element:
                            // An empty hit set is passed, so links inside these elements are never
                            // marked HIT.
                            ElementStartHandler(subXReader, sw, new HashSet<int>());
                            break;
                        case XmlNodeType.EntityReference:
                            EntityReferenceHandler(subXReader, sw, null);
                            break;
                        case XmlNodeType.EndElement:
                            ElementEndHandler(subXReader, sw);
                            break;
                        default:
                            break;
                    }
                }

                // A zone that ended at or before the block's first word does not apply to the
                // block.
                if (active != null && active.End.TermIndex != Position.AbsoluteEnd.TermIndex && active.End.TermIndex <= currentWordCount)
                    active = null;

                IHighlightZone next = active;
                IHighlightZone unmergedLastZone = active;

                // Zones are taken while the block has words and the next zone starts at the
                // absolute start or within the inclusive window [currentWordCount,
                // currentWordCount + totalWords]. For example, with a count of 10 and 4 words, a
                // zone starting at 12 is taken but one at 15 is not.
                while (queue.Count > 0 && (
                        totalWords > 0 && 
                        (
                            queue.Peek().Start.TermIndex == Position.AbsoluteStart.TermIndex || 
                            (queue.Peek().Start.TermIndex >= currentWordCount && queue.Peek().Start.TermIndex <= currentWordCount + totalWords)
                        )
                    )
                )
                {
                    active = queue.Dequeue();
                    if (next != null)
                    {
                        // Before each merge, unmergedLastZone keeps a Clone() of the newly
                        // dequeued zone, so that zone's own data can continue after the block.
                        unmergedLastZone = (IHighlightZone)active.Clone();
                        active.Merge(next);
                    }
                    next = active;
                }

                // The count is advanced past every word in the block, as TextHandler would have
                // done word by word.
                currentWordCount = currentWordCount + totalWords;

                if (active != null)
                {
                    writer.Write(@"<span class=""roanchor""></span>");
                    active.WriteStartFormatting(writer);
                }
                writer.Write(sw.ToString());
                if (active != null)
                {
                    active.WriteEndFormatting(writer);
                    // After the block the last dequeued zone becomes active again, unmerged, but
                    // only if it still reaches beyond the block's words or runs to the absolute
                    // end.
                    active = unmergedLastZone;
                    if (active != null)
                        if (active.End.TermIndex < currentWordCount && active.End.TermIndex != Position.AbsoluteEnd.TermIndex)
                            active = null;
                }
                // A queued zone whose start was passed inside the block becomes active without
                // start formatting being written here. TextHandler writes that formatting at the
                // start of the next text node.
                if (active == null && queue.Count > 0 && queue.Peek().Start.TermIndex < currentWordCount)
                    active = queue.Dequeue();
            }
        }

        /// <summary>
        /// Writes one text node, opening and closing zone formatting at word positions. A zone
        /// carried in from an earlier node is reopened at the start of this node and closed at its
        /// end. A zone spanning several nodes therefore produces one formatting pair per node.
        /// Entity reference matches are copied without counting. Each real word increments
        /// currentWordCount.
        /// </summary>
        static void TextHandler(string text, TextWriter writer, ref IHighlightZone active, Queue<IHighlightZone> queue, Regex regexWords, ref int currentWordCount, Regex regexEntRef)
        {
            // A zone at the absolute start opens on the first text node reached, before any word
            // test.
            if (active == null && queue.Count > 0 && queue.Peek().Start.TermIndex == Position.AbsoluteStart.TermIndex)
                active = queue.Dequeue();

            if (active != null)
                active.WriteStartFormatting(writer);

            MatchCollection matches = regexWords.Matches(text);

            if (matches.Count == 0)
                writer.Write(text);
            else
            {
                using (StringReader tReader = new StringReader(text))
                {
                    const int bufferSize = 0x1000;
                    int textWidth = 0;
                    int read = 0;
                    char[] buffer = new char[bufferSize];
                    for (int i = 0; i < matches.Count; i++)
                    {
                        Array.Clear(buffer, 0, bufferSize);
                        // Copies the gap between the previous position and this match; textWidth
                        // is the reader's offset into text.
                        read = tReader.Read(buffer, 0, (matches[i].Index - textWidth) < 0 ? 0 : (matches[i].Index - textWidth));
                        textWidth += read;
                        writer.Write(buffer, 0, read);

                        // Entity references are copied as-is and skipped by continue, so they
                        // never advance currentWordCount.
                        if (regexEntRef.IsMatch(matches[i].Value))
                        {
                            read = tReader.Read(buffer, 0, (matches[i].Length) < 0 ? 0 : (matches[i].Length));
                            textWidth += read;
                            writer.Write(buffer, 0, read);
                            continue;
                        }

                        // Number of characters of the current word already consumed, so start and
                        // end offsets inside the word can be turned into read lengths.
                        int charRangeUsed = 0;

                        // The open zone ends in this word. The first End.TermCharacterIndex
                        // characters are written inside it, then its formatting is closed.
                        if (active != null && active.End.TermIndex == currentWordCount)
                        {
                            read = tReader.Read(buffer, 0, (active.End.TermCharacterIndex) < 0 ? 0 : (active.End.TermCharacterIndex));
                            textWidth += read;
                            charRangeUsed += read;
                            writer.Write(buffer, 0, read);

                            active.WriteEndFormatting(writer);
                            active = null;
                        }
                        // Opens each queued zone that starts in this word. Several zones can open
                        // and close within one word. For example, in "abcdef" a zone 0..2 and a
                        // zone 4..6 give [ab]cd[ef]: "ab" is read for the first zone, "cd" is
                        // written as a gap, and "ef" is read for the second.
                        while (active == null && (queue.Count > 0 && queue.Peek().Start.TermIndex == currentWordCount))
                        {
                            active = queue.Dequeue();
                            if (active.Start.TermCharacterIndex > charRangeUsed)
                            {
                                read = tReader.Read(buffer, 0, (active.Start.TermCharacterIndex - charRangeUsed) < 0 ? 0 : (active.Start.TermCharacterIndex - charRangeUsed));
                                textWidth += read;
                                charRangeUsed += read;
                                writer.Write(buffer, 0, read);
                            }

                            active.WriteStartFormatting(writer);

                            if (active.End.TermIndex == currentWordCount)
                            {
                                read = tReader.Read(buffer, 0, (active.End.TermCharacterIndex - charRangeUsed) < 0 ? 0 : (active.End.TermCharacterIndex - charRangeUsed));
                                textWidth += read;
                                charRangeUsed += read;
                                writer.Write(buffer, 0, read);

                                active.WriteEndFormatting(writer);
                                active = null;
                            }
                        }
                        // Whatever is left of the word after the zone boundaries is written
                        // plainly, or inside a zone that stays open.
                        if (charRangeUsed < matches[i].Length)
                        {
                            read = tReader.Read(buffer, 0, (matches[i].Length - charRangeUsed) < 0 ? 0 : (matches[i].Length - charRangeUsed));
                            textWidth += read;
                            writer.Write(buffer, 0, read);
                        }

                        currentWordCount++;
                        // With nothing open and nothing queued, word matching stops, and the rest
                        // of the node is copied by ReadToEnd below.
                        if (active == null && queue.Count == 0)
                            break;
                    }
                    writer.Write(tReader.ReadToEnd());
                    tReader.Close();
                }
            }

            // Closes formatting for a zone that continues past this node. The next node reopens
            // it.
            if (active != null)
                active.WriteEndFormatting(writer);
        }

        #endregion

        #region public SEARCH RESULTS EXCERPTS

        /// <summary>
        /// Splits plain text, which is not parsed as markup, into ContentExcerpt items, alternating
        /// plain pieces and pieces covered by a zone, using the same word walk as TextHandler. A
        /// plain piece of more than 20 space-separated tokens before a zone is shortened. Trailing
        /// text after the last zone keeps only its first 15 tokens. The first excerpt is prefixed
        /// with " ... ".
        /// </summary>
        public static IEnumerable<global::Interfaces.Views.IContentExcerpt> SearchExcerptHandler(String text, IEnumerable<IHighlightZone> highlights)
        {
            int currentWordCount = 0;
            Regex regexWords = new Regex(@"(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)|[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            Regex regexEntRef = new Regex(@"^(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            Queue<IHighlightZone> queue = new Queue<IHighlightZone>(highlights);

            TextWriter tW = new StringWriter();

            List<ContentExcerpt> excerpts = new List<ContentExcerpt>();

            IHighlightZone? active = null;
            active = null;
            tW = new StringWriter();
            // A zone starting at the absolute start is open from the first character. If the text
            // has no words, all of it becomes a single highlighted excerpt.
            if (active == null && queue.Count > 0 && queue.Peek().Start.TermIndex == Position.AbsoluteStart.TermIndex)
                active = queue.Dequeue();

            MatchCollection matches = regexWords.Matches(text);

            if (matches.Count == 0)
                tW.Write(text);
            else
            {
                using (StringReader tReader = new StringReader(text))
                {
                    const int bufferSize = 0x1000;
                    int textWidth = 0;
                    int read = 0;
                    char[] buffer = new char[bufferSize];
                    for (int i = 0; i < matches.Count; i++)
                    {
                        Array.Clear(buffer, 0, bufferSize);
                        read = tReader.Read(buffer, 0, (matches[i].Index - textWidth) < 0 ? 0 : (matches[i].Index - textWidth));
                        textWidth += read;
                        tW.Write(buffer, 0, read);

                        if (regexEntRef.IsMatch(matches[i].Value))
                        {
                            read = tReader.Read(buffer, 0, (matches[i].Length) < 0 ? 0 : (matches[i].Length));
                            textWidth += read;
                            tW.Write(buffer, 0, read);
                            continue;
                        }

                        int charRangeUsed = 0;

                        // The open zone ends in this word. Its text up to End.TermCharacterIndex
                        // is emitted as a highlighted excerpt, and the writer is reset for the
                        // next piece.
                        if (active != null && active.End.TermIndex == currentWordCount)
                        {
                            read = tReader.Read(buffer, 0, (active.End.TermCharacterIndex) < 0 ? 0 : (active.End.TermCharacterIndex));
                            textWidth += read;
                            charRangeUsed += read;
                            tW.Write(buffer, 0, read);

                            excerpts.Add(new ContentExcerpt()
                            {
                                Content = tW.ToString(),
                                IsHighlight = true
                            });
                            tW = new StringWriter();

                            active = null;
                        }
                        // Before a zone opens, the text gathered since the previous piece,
                        // including the part of this word before the start offset, is emitted as a
                        // plain excerpt.
                        while (active == null && (queue.Count > 0 && queue.Peek().Start.TermIndex == currentWordCount))
                        {
                            active = queue.Dequeue();
                            if (active.Start.TermCharacterIndex > charRangeUsed)
                            {
                                read = tReader.Read(buffer, 0, (active.Start.TermCharacterIndex - charRangeUsed) < 0 ? 0 : (active.Start.TermCharacterIndex - charRangeUsed));
                                textWidth += read;
                                charRangeUsed += read;
                                tW.Write(buffer, 0, read);
                            }
                            List<string> strings = tW.ToString().Split(' ').ToList();
                            // For example, 30 tokens are cut to tokens 0-9, " ... ", then tokens
                            // 25-29, joined with single spaces.
                            if (strings.Count > 20) //Add "..." after first ten words and before final five words
                            {
                                List<string> tokens = strings.Take(10).ToList();
                                tokens.Add(" ... ");
                                tokens.AddRange(strings.Skip(strings.Count - 5).Take(5).ToList());
                                strings = tokens;
                            }
                            excerpts.Add(new ContentExcerpt() { 
                                Content = string.Join(" ", strings),
                                IsHighlight = false,
                            });
                            tW = new StringWriter();

                            // A zone that starts and ends in the same word produces its
                            // highlighted excerpt right away.
                            if (active.End.TermIndex == currentWordCount)
                            {
                                read = tReader.Read(buffer, 0, (active.End.TermCharacterIndex - charRangeUsed) < 0 ? 0 : (active.End.TermCharacterIndex - charRangeUsed));
                                textWidth += read;
                                charRangeUsed += read;
                                tW.Write(buffer, 0, read);

                                excerpts.Add(new ContentExcerpt()
                                {
                                    Content = tW.ToString(),
                                    IsHighlight = true
                                });
                                tW = new StringWriter();

                                active = null;
                            }
                        }
                        // The rest of the word goes into the current piece, which is highlighted
                        // or plain depending on whether a zone is open.
                        if (charRangeUsed < matches[i].Length)
                        {
                            read = tReader.Read(buffer, 0, (matches[i].Length - charRangeUsed) < 0 ? 0 : (matches[i].Length - charRangeUsed));
                            textWidth += read;
                            tW.Write(buffer, 0, read);
                        }

                        currentWordCount++;
                        if (active == null && queue.Count == 0)
                            break;
                    }
                    // Remaining text after the walk becomes a final plain excerpt of at most 15
                    // space-separated tokens. Whitespace-only leftovers are dropped.
                    tW.Write(tReader.ReadToEnd());
                    if (!string.IsNullOrWhiteSpace(tW.ToString()))
                    {
                        excerpts.Add(new ContentExcerpt()
                        {
                            Content = string.Join(" ", tW.ToString().Split(' ').Take(15)),
                            IsHighlight = false
                        });
                        tW = new StringWriter();
                    }
                    tReader.Close();
                }
            }
            
            // A zone still open at the end is emitted as a highlighted excerpt from whatever the
            // writer holds at this point.
            if (active != null)
            {
                excerpts.Add(new ContentExcerpt()
                {
                    Content = tW.ToString(),
                    IsHighlight = true
                });
                tW = new StringWriter();
            }
            // The leading " ... " marks the first piece as cut out of a longer text.
            if (excerpts.Count > 0)
                excerpts[0].Content = " ... " + excerpts[0].Content;
            return excerpts;
        }

        #endregion

        #region static void WhitespaceHandler

        /// <summary>
        /// Whitespace between elements is wrapped in the open zone's formatting, so a highlight
        /// looks continuous across tag boundaries.
        /// </summary>
        static void WhitespaceHandler(XmlReader xReader, TextWriter writer, IHighlightZone active)
        {
            if (active != null)
                active.WriteStartFormatting(writer);

            writer.Write(xReader.Value);

            if (active != null)
                active.WriteEndFormatting(writer);
        }

        #endregion

        #region static void EntityReferenceHandler

        /// <summary>
        /// Entity references are resolved with the named table; unknown names are written back as
        /// &amp;name;. The output is wrapped in the open zone's formatting, like whitespace.
        /// </summary>
        static void EntityReferenceHandler(XmlReader xReader, TextWriter writer, IHighlightZone active)
        {
            if (active != null)
                active.WriteStartFormatting(writer);

            writer.Write(HtmlNamedEntityReferenceReplaceHandler(xReader.Name));

            if (active != null)
                active.WriteEndFormatting(writer);
        }

        #endregion

        #region static void ElementStartHandler
        /// <summary>
        /// Writes an element's start tag again. The synthetic root is skipped, and attribute values
        /// are escaped again. On a hit link the first class attribute gets " HIT" appended. For
        /// example, class="link" becomes class="link HIT". If the link has no class attribute,
        /// class="HIT" is added.
        /// </summary>
        static void ElementStartHandler(XmlReader xReader, TextWriter writer, HashSet<int> navOrPopHit)
        {
            if (xReader.Name == ROOT)
                return;
            if (!string.IsNullOrEmpty(xReader.Prefix))
                writer.Write("<{0}:{1}", xReader.Prefix, xReader.Name);
            else
                writer.Write("<{0}", xReader.Name);

            if (!xReader.HasAttributes)
            {
                ElementFinish(xReader, writer);
                return;
            }

            bool hitLink = IsHitLink(xReader, navOrPopHit);
            bool hitClassPending = true;
            while (xReader.MoveToNextAttribute())
            {
                if (!hitLink)
                    WriteAttribute(xReader, writer);
                else if (hitClassPending && xReader.Name.ToUpper().Equals("CLASS"))
                {
                    if (!string.IsNullOrEmpty(xReader.Prefix))
                        writer.Write(@" {0}:{1}={3}{2}{3}", xReader.Prefix, xReader.Name, xReader.Value + " HIT", xReader.QuoteChar);
                    else
                        writer.Write(@" {0}={2}{1}{2}", xReader.Name, xReader.Value + " HIT", xReader.QuoteChar);
                    hitClassPending = false;
                } 
                else 
                    WriteAttribute(xReader, writer);
            }
            // Moves the reader back from the last attribute to the element, so that ElementFinish
            // can read IsEmptyElement and Name.
            xReader.MoveToElement();
            if (hitLink && hitClassPending)
            {
                writer.Write(@" class=""HIT""");
            }
            ElementFinish(xReader, writer);
        }

        /// <summary>
        /// True only when href is at least 4 characters, starts with NAV or POP in any case, and
        /// the text from index 4 parses as an int that is in navOrPopHit. The character at index 3
        /// is skipped, so "pop-7" gives 7 and "nav_12" gives 12.
        /// </summary>
        private static bool IsHitLink(XmlReader xReader, HashSet<int> navOrPopHit)
        {
            if (navOrPopHit == null || navOrPopHit.Count == 0)
                return false;
            string hrefValue = xReader.GetAttribute("href");
            if (string.IsNullOrWhiteSpace(hrefValue) || hrefValue.Length < 4)
                return false;
            if (!hrefValue.Substring(0, 3).ToUpper().Equals("NAV") && !hrefValue.Substring(0, 3).ToUpper().Equals("POP"))
                return false;

            int NavPopNumber = 0;
            if (!int.TryParse(hrefValue.Substring(4), out NavPopNumber))
                return false;
            if (navOrPopHit.Contains(NavPopNumber))
                return true;
            return false;
        }

        /// <summary>
        /// Escapes &amp;, &lt; and the attribute's own quote character, then writes the attribute
        /// with that same quote, so the value cannot end the attribute early.
        /// </summary>
        private static void WriteAttribute(XmlReader xReader, TextWriter writer)
        {
            string value = xReader.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(xReader.QuoteChar.ToString(), xReader.QuoteChar == '"' ? "&quot;" : "&#39;");
            if (!string.IsNullOrEmpty(xReader.Prefix))
                writer.Write(@" {1}={3}{2}{3}", xReader.Prefix, xReader.Name, value, xReader.QuoteChar);
            else
                writer.Write(@" {0}={2}{1}{2}", xReader.Name, value, xReader.QuoteChar);
        }

        /// <summary>
        /// Empty elements listed in HtmlVoidElements are written self-closed. Other empty elements
        /// get an explicit end tag, so &lt;div/&gt; becomes &lt;div&gt;&lt;/div&gt;.
        /// </summary>
        static void ElementFinish(XmlReader xReader, TextWriter writer)
        {
            if (xReader.IsEmptyElement)
            {
                if (HtmlVoidElements.Contains(xReader.Name))
                    writer.Write(" />");
                else
                {
                    writer.Write(">");
                    ElementEndHandler(xReader, writer);
                }
            }
            else
                writer.Write(">");
        }
        #endregion

        #region static void ElementEndHandler

        /// <summary>
        /// Also called from ElementFinish while the reader is still on the start element, where
        /// Name and Prefix are the same. The synthetic root's end tag is suppressed.
        /// </summary>
        static void ElementEndHandler(XmlReader xReader, TextWriter writer)
        {
            if (xReader.Name != ROOT)
                if (!string.IsNullOrEmpty(xReader.Prefix))
                    writer.Write("</{0}:{1}>", xReader.Prefix, xReader.Name);
                else
                    writer.Write("</{0}>", xReader.Name);
        }

        #endregion

        #region static string EntityReplaceHandler

        /// <summary>
        /// Regex callback that expects a group named "ent". It tries the numbered table first, with
        /// the name lower-cased, then the case-sensitive named table. If neither knows the name,
        /// the match is returned unchanged.
        /// </summary>
        static string EntityReplaceHandler(Match m)
        {
            string ent = m.Groups["ent"].Value;

            string namedEnt = ReplaceNumberedEnt(ent.ToLower());

            if (!string.IsNullOrEmpty(namedEnt))
                return namedEnt;

            namedEnt = ReplaceNamedEnt(ent);
            if (!string.IsNullOrEmpty(namedEnt))
                return namedEnt;

            return m.Value;
        }

        /// <summary>
        /// Regex callback that looks up the "num" group in the numbered table and keeps the
        /// original match when the table has no entry.
        /// </summary>
        static string HtmlNumberedEntityReplaceHandler(Match m)
        {
            string namedEnt = ReplaceNumberedEnt((m.Groups["num"].Value.StartsWith("#") ? "#" : "") + m.Groups["num"].Value);

            if (!string.IsNullOrEmpty(namedEnt))
                return namedEnt;
            return m.Value;
        }

        /// <summary>
        /// Strips the leading &amp; and trailing ; before the lookup. For example, "&amp;eacute;"
        /// is looked up as "eacute", while an unknown "&amp;foo;" is returned unchanged.
        /// </summary>
        static string HtmlNamedEntityReplaceHandler(Match m)
        {
            string ent = m.Value.Substring(1, m.Value.Length - 2);
            string namedEnt = ReplaceNamedEnt(ent);
            if (!string.IsNullOrEmpty(namedEnt))
                return namedEnt;
            return m.Value;
        }

        /// <summary>
        /// Takes the name of an EntityReference node, without &amp; or ;, and rebuilds &amp;name;
        /// when the table has no entry.
        /// </summary>
        static string HtmlNamedEntityReferenceReplaceHandler(String entityReference)
        {
            string namedEnt = ReplaceNamedEnt(entityReference);

            if (!string.IsNullOrEmpty(namedEnt))
                return namedEnt;

            return "&" + entityReference + ";";
        }

        /// <summary>
        /// Only &lt;, &gt; and a bare &amp; reach this callback through regexEncodeChars; the
        /// default branch returns anything else as it is.
        /// </summary>
        static string HtmlEncodeReplaceHandler(Match m)
        {
            switch (m.Value)
            {
                case "<":
                    return "&lt;";
                case ">":
                    return "&gt;";
                case "&":
                    return "&amp;";
                default:
                    return m.Value;
            }
        }

        /// <summary>
        /// Keys are "#x" followed by exactly four lower-case hex digits. Each key returns a
        /// one-character string with that code. Any other form, such as a decimal "#233" or an
        /// unpadded "#xe9", returns null, as do unlisted codes.
        /// </summary>
        static string ReplaceNumberedEnt(string ent)
        {
            switch (ent)
            {
                case "#x0098":
                    return '\x0098'.ToString();
                case "#x009a":
                    return '\x009A'.ToString();
                case "#x00ff":
                    return '\xFF'.ToString();
                case "#x00e0":
                    return '\xE0'.ToString();
                case "#x00e1":
                    return '\xE1'.ToString();
                case "#x00e2":
                    return '\xE2'.ToString();
                case "#x00e3":
                    return '\xE3'.ToString();
                case "#x00e4":
                    return '\xE4'.ToString();
                case "#x00e5":
                    return '\xE5'.ToString();
                case "#x00e6":
                    return '\xE6'.ToString();
                case "#x00e7":
                    return '\xE7'.ToString();
                case "#x00e8":
                    return '\xE8'.ToString();
                case "#x00e9":
                    return '\xE9'.ToString();
                case "#x00ea":
                    return '\xEA'.ToString();
                case "#x00eb":
                    return '\xEB'.ToString();
                case "#x00ec":
                    return '\xEC'.ToString();
                case "#x00ed":
                    return '\xED'.ToString();
                case "#x00ee":
                    return '\xEE'.ToString();
                case "#x00ef":
                    return '\xEF'.ToString();
                case "#x00f0":
                    return '\xF0'.ToString();
                case "#x00f1":
                    return '\xF1'.ToString();
                case "#x00f2":
                    return '\xF2'.ToString();
                case "#x00f3":
                    return '\xF3'.ToString();
                case "#x00f4":
                    return '\xF4'.ToString();
                case "#x00f5":
                    return '\xF5'.ToString();
                case "#x00f6":
                    return '\xF6'.ToString();
                case "#x00f8":
                    return '\xF8'.ToString();
                case "#x00f9":
                    return '\xF9'.ToString();
                case "#x00fa":
                    return '\xFA'.ToString();
                case "#x00fb":
                    return '\xFB'.ToString();
                case "#x00fc":
                    return '\xFC'.ToString();
                case "#x00fd":
                    return '\xFD'.ToString();
                case "#x00fe":
                    return '\xFE'.ToString();
                case "#x008a":
                    return '\x008A'.ToString();
                case "#x008c":
                    return '\x008C'.ToString();
                case "#x009f":
                    return '\x009F'.ToString();
                case "#x00c0":
                    return '\xC0'.ToString();
                case "#x00c1":
                    return '\xC1'.ToString();
                case "#x00c2":
                    return '\xC2'.ToString();
                case "#x00c3":
                    return '\xC3'.ToString();
                case "#x00c4":
                    return '\xC4'.ToString();
                case "#x00c5":
                    return '\xC5'.ToString();
                case "#x00c6":
                    return '\xC6'.ToString();
                case "#x00c7":
                    return '\xC7'.ToString();
                case "#x00c8":
                    return '\xC8'.ToString();
                case "#x00c9":
                    return '\xC9'.ToString();
                case "#x00ca":
                    return '\xCA'.ToString();
                case "#x00cb":
                    return '\xCB'.ToString();
                case "#x00cc":
                    return '\xCC'.ToString();
                case "#x00cd":
                    return '\xCD'.ToString();
                case "#x00ce":
                    return '\xCE'.ToString();
                case "#x00cf":
                    return '\xCF'.ToString();
                case "#x00d0":
                    return '\xD0'.ToString();
                case "#x00d1":
                    return '\xD1'.ToString();
                case "#x00d2":
                    return '\xD2'.ToString();
                case "#x00d3":
                    return '\xD3'.ToString();
                case "#x00d4":
                    return '\xD4'.ToString();
                case "#x00d5":
                    return '\xD5'.ToString();
                case "#x00d6":
                    return '\xD6'.ToString();
                case "#x00d8":
                    return '\xD8'.ToString();
                case "#x00d9":
                    return '\xD9'.ToString();
                case "#x00da":
                    return '\xDA'.ToString();
                case "#x00db":
                    return '\xDB'.ToString();
                case "#x00dc":
                    return '\xDC'.ToString();
                case "#x00dd":
                    return '\xDD'.ToString();
                case "#x00de":
                    return '\xDE'.ToString();
                case "#x0093":
                    return '\x0093'.ToString();
                case "#x0094":
                    return '\x0094'.ToString();
                case "#x201c":
                    return '\x201C'.ToString();
                case "#x201d":
                    return '\x201D'.ToString();
                case "#x00b0":
                    return '\xB0'.ToString();
                case "#x0026":
                    return '\x0026'.ToString();
                case "#x00ab":
                    return '\xAB'.ToString();
                case "#x00bb":
                    return '\xBB'.ToString();
                case "#x2014":
                    return '\x2014'.ToString();
                case "#x2018":
                    return '\x2018'.ToString();
                case "#x2019":
                    return '\x2019'.ToString();
                case "#x2022":
                    return '\x2022'.ToString();
                case "#x2026":
                    return '\x2026'.ToString();
                case "#x25a1":
                    return '\x25A1'.ToString();
                case "#x25cb":
                    return '\x25CB'.ToString();
                case "#x2713":
                    return '\x2713'.ToString();
                case "#x2032":
                    return '\u2032'.ToString();
                case "#x00b1":
                    return '\xB1'.ToString();
                case "#x00ba":
                    return '\xBA'.ToString();
                case "#x00d7":
                    return '\xD7'.ToString();
                case "#x00f7":
                    return '\xF7'.ToString();
                case "#x00ae":
                    return '\xAE'.ToString();
                case "#x00a0":
                    return '\x00A0'.ToString();
                case "#x2013":
                    return '\x2013'.ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts an HTML named entity to the equivalent character or XML entity. This method is case sensitive.
        /// </summary>
        /// <param name="ent">The entity name.</param>
        /// <returns>The replacement text, or null when the entity is not known.</returns>
        static string ReplaceNamedEnt(string ent)
        {
            switch (ent)
            {
                case "Mu":
                    return 'Μ'.ToString();
                case "acirc":
                    return 'â'.ToString();
                case "aring":
                    return 'å'.ToString();
                case "aelig":
                    return 'æ'.ToString();
                case "alpha":
                    return 'α'.ToString();
                case "AElig":
                    return 'Æ'.ToString();
                // amp, lt and gt return escaped text rather than the bare character, so
                // markup-significant characters stay escaped in the output.
                case "amp":
                    return "&amp;";
                case "auml":
                    return 'ä'.ToString();
                case "Auml":
                    return 'Ä'.ToString();
                case "agrave":
                    return 'à'.ToString();
                case "aacute":
                    return 'á'.ToString();
                case "Agrave":
                    return 'À'.ToString();
                case "Aacute":
                    return 'Á'.ToString();
                case "Alpha":
                    return 'Α'.ToString();
                case "Acirc":
                    return 'Â'.ToString();
                case "Aring":
                    return 'Å'.ToString();
                case "atilde":
                    return 'ã'.ToString();
                case "Atilde":
                    return 'Ã'.ToString();
                case "beta":
                    return 'β'.ToString();
                case "Beta":
                    return 'Β'.ToString();
                case "bull":
                    return '•'.ToString();
                case "ccedil":
                    return 'ç'.ToString();
                case "Ccedil":
                    return 'Ç'.ToString();
                case "gt":
                    return "&gt;";
                case "Euml":
                    return 'Ë'.ToString();
                case "ETH":
                    return 'Ð'.ToString();
                case "ecirc":
                    return 'ê'.ToString();
                case "euml":
                    return 'ë'.ToString();
                case "eth":
                    return 'ð'.ToString();
                case "egrave":
                    return 'è'.ToString();
                case "eacute":
                    return 'é'.ToString();
                case "Egrave":
                    return 'È'.ToString();
                case "Eacute":
                    return 'É'.ToString();
                case "Ecirc":
                    return 'Ê'.ToString();
                case "icirc":
                    return 'î'.ToString();
                case "iuml":
                    return 'ï'.ToString();
                case "igrave":
                    return 'ì'.ToString();
                case "iacute":
                    return 'í'.ToString();
                case "Igrave":
                    return 'Ì'.ToString();
                case "Iacute":
                    return 'Í'.ToString();
                case "Iuml":
                    return 'Ï'.ToString();
                case "Icirc":
                    return 'Î'.ToString();
                case "lt":
                    return "&lt;";
                case "mu":
                    return 'μ'.ToString();
                case "mdash":
                    return '—'.ToString();
                case "ndash":
                    return '–'.ToString();
                case "lsquo":
                    return '‘'.ToString();
                case "ldquo":
                    return '“'.ToString();
                case "rsquo":
                    return '’'.ToString();
                case "rdquo":
                    return '”'.ToString();
                case "ntilde":
                    return 'ñ'.ToString();
                case "Ntilde":
                    return 'Ñ'.ToString();
                case "OElig":
                    return 'Œ'.ToString();
                case "oelig":
                    return 'œ'.ToString();
                case "Oacute":
                    return 'Ó'.ToString();
                case "Ocirc":
                    return 'Ô'.ToString();
                case "otilde":
                    return 'õ'.ToString();
                case "oslash":
                    return 'ø'.ToString();
                case "oacute":
                    return 'ó'.ToString();
                case "ocirc":
                    return 'ô'.ToString();
                case "ouml":
                    return 'ö'.ToString();
                case "Ouml":
                    return 'Ö'.ToString();
                case "ograve":
                    return 'ò'.ToString();
                case "Otilde":
                    return 'Õ'.ToString();
                case "Ograve":
                    return 'Ò'.ToString();
                case "Oslash":
                    return 'Ø'.ToString();
                case "quot":
                    return '"'.ToString();
                case "Sigma":
                    return 'Σ'.ToString();
                case "sigma":
                    return 'σ'.ToString();
                case "scaron":
                    return '\u0161'.ToString();
                case "Scaron":
                    return '\u0160'.ToString();
                case "sum":
                    return '∑'.ToString();
                case "thorn":
                    return 'þ'.ToString();
                case "THORN":
                    return 'Þ'.ToString();
                case "ucirc":
                    return 'û'.ToString();
                case "uuml":
                    return 'ü'.ToString();
                case "ugrave":
                    return 'ù'.ToString();
                case "uacute":
                    return 'ú'.ToString();
                case "Ucirc":
                    return 'Û'.ToString();
                case "Uuml":
                    return 'Ü'.ToString();
                case "Ugrave":
                    return 'Ù'.ToString();
                case "Uacute":
                    return 'Ú'.ToString();
                case "Yacute":
                    return 'Ý'.ToString();
                case "yacute":
                    return 'ý'.ToString();
                case "yuml":
                    return 'ÿ'.ToString();
                case "Yuml":
                    return '\u0178'.ToString();
                // nbsp becomes an ordinary space, so in ExtractHighlightContent it is also
                // collapsed together with neighbouring spaces.
                case "nbsp":
                    return " ";
                default:
                    //Not found
                    return null;
            }
        }
        #endregion

        #region StringReplace
        /// <summary>
        /// Lower-cases using invariant culture rules, which apply to any char, not only Latin-1.
        /// </summary>
        static char ToLowerLatin1(char input)
        {
            return char.ToLowerInvariant(input);
        }
        #endregion

        public static IEnumerable<global::Interfaces.Views.IContentExcerpt> FormatSearchExcerpts(string cmltext, IEnumerable<RALROZA.Presenters.Interfaces.IHighlightZone> highlightZones)
        {
            return new List<ContentExcerpt>();
        }
    }
}
