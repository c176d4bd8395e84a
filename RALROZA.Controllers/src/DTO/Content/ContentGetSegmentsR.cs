/*
 * Holds content segments in a public IContentSegment sequence field, which is null until assigned.
 */
namespace RALROZA.Controllers.DTO.Content;

using System.Collections.Generic;

using RALROZA.Model;
using RALROZA.Model.Interfaces.Content;

public class ContentGetSegmentsR
{
    public IEnumerable<IContentSegment> Segments;
}
