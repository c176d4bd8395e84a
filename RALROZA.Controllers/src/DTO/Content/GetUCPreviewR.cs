/*
 * Holds a sequence of preview segments plus two single segments, PreviewPopup and
 * PreviewPopupParent. All three are public fields that start as null.
 */
namespace RALROZA.Controllers.DTO.Content;

using System.Collections.Generic;

using RALROZA.Model;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;

public class GetUCPreviewR
{
    public IEnumerable<IContentSegment> Preview;

    public IContentSegment PreviewPopup;

    public IContentSegment PreviewPopupParent;
}
