using RALROZA.Model;

namespace Interfaces.Model.Community
{
    /// <summary>
    /// A range of a page covered by a shared (global) note, with the note itself.
    /// </summary>
    public interface IRelationalGlobalNoteRange
    {
        GlobalNote GlobalNote { get; }
    }
}
