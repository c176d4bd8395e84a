/*
 * Request and response shapes for printing user content: printing segments chosen by an integer
 * filter, reporting word counts when the print selection changes, and printing a selection between
 * two document offsets. Segment and selection printing both take a highlights flag and head
 * content string, and selection printing also takes raw content.
 */
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.sqlitenet.UserContent;
using RALROZA.Utility.Enums;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    /// <summary>
    /// Filter is a sequence of integer ids; the response returns the matching IContentSegment
    /// items.
    /// </summary>
    public class SegmentsPrint
    {
        public IEnumerable<int> Filter { get; set; }

        public bool ShowHighlights { get; set; }

        public string HeadContent { get; set; }
    }

    //Response
    public class SegmentsPrintR
    {
        public IEnumerable<IContentSegment> SelectedSegments { get; set; }
    }

    public class PrintSelectionChanged
    {
        public IEnumerable<int> Filter { get; set; }
    }

    /// <summary>
    /// Reports Words next to MaxWords; this type enforces no limit between them.
    /// </summary>
    public class PrintSelectionChangedR
    {
        public int Words { get; set; }

        public int MaxWords { get; set; }
    }

    public class SelectionPrint
    {
        public int FirstDocId { get; set; }

        public int SecondDocId { get; set; }

        public int FirstOffset { get; set; }

        public int LastOffset { get; set; }

        public bool ShowHighlights { get; set; }

        public string HeadContent { get; set; }

        public string RawContent { get; set; }
    }

    /// <summary>
    /// The printed output comes back as one raw string.
    /// </summary>
    public class SelectionPrintR
    {
        public string RawPrint { get; set; }
    }
}
