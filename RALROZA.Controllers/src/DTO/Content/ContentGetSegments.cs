/*
 * Carries a sequence of int doc ids and a highlight flag, both as public fields, not properties.
 */
namespace RALROZA.Controllers.DTO.Content;

using System.Collections.Generic;

using RALROZA.Model;
using RALROZA.Model.Interfaces.Content;

public class ContentGetSegments
{
    public IEnumerable<int> DocIds;

    public bool ShouldHighlight;
}
