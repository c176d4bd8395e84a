/*
 * Extends ObdevexBatch of ContentSegment with extra navigation settings: Refresh and InPlace
 * flags, an optional Popup segment, int Annotation, Favourite, RelativeOffset and TargetHeadId
 * values, a HitDirection and a Selector string. Any value left unset keeps its type default, so
 * Popup and Selector start as null and the flags start as false.
 */
namespace RALROZA.Controllers.DTO.Content;

using RALROZA.Common;
using RALROZA.Model;
using RALROZA.Utility.Enums;

public class ContentNavigationR : ObdevexBatch<ContentSegment>
{
    public bool Refresh
    {
        get;
        set;
    }

    public ContentSegment Popup
    {
        get;
        set;
    }

    public bool InPlace
    {
        get;
        set;
    }

    public int Annotation
    {
        get;
        set;
    }

    public HitDirection HitDirection
    {
        get;
        set;
    }

    public int Favourite
    {
        get;
        set;
    }

    public int RelativeOffset
    {
        get;
        set;
    }

    public string Selector
    {
        get;
        set;
    }

    public int TargetHeadId
    {
        get;
        set;
    }
}
