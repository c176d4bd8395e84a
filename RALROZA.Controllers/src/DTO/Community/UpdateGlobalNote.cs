/*
 * Describes two document positions, each given as an int doc id, offset and word count, together
 * with the GlobalNote to apply.
 */
namespace RALROZA.Controllers.DTO.Community;

public class UpdateGlobalNote
{
    public int FirstDocId
    {
        get;
        set;
    }

    public int FirstOffset
    {
        get;
        set;
    }

    public int FirstWordCount
    {
        get;
        set;
    }

    public int SecondDocId
    {
        get;
        set;
    }

    public int SecondOffset
    {
        get;
        set;
    }

    public int SecondWordCount
    {
        get;
        set;
    }

    /// <summary>
    /// Typed as the concrete RALROZA.Model.GlobalNote, not the IGlobalNote interface that
    /// GlobalNoteViewModel exposes.
    /// </summary>
    public RALROZA.Model.GlobalNote Note
    {
        get;
        set;
    }
}
