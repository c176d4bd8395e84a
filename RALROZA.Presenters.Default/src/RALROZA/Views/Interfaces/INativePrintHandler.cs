using System.Collections.Generic;
using RALROZA.Model.Interfaces.Content;

namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// Sends content to the platform's printer: rendered documents, a selection, or a page the
    /// front end has formatted already. headContent is the html head (styles) to print with.
    /// </summary>
    public interface INativePrintHandler
    {
        void PrintSegments(List<IContentSegment> segments, string headContent);

        void PrintSelection(string rawContent, string headContent);

        void PrintFormattedPayload(string formattedPrintPayload);
    }
}
