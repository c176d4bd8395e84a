/*
 * Describes two positions, each given as an int doc id and offset; unlike UpdateGlobalNote, it
 * carries no word counts.
 */
namespace RALROZA.Controllers.DTO.Content;


public class CreateExternalLink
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
}
