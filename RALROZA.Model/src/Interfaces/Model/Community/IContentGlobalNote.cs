namespace Interfaces.Model.Community
{
    /// <summary>
    /// A shared (global) note on a page, and whether the current search hits it.
    /// </summary>
    public interface IContentGlobalNote
    {
        long Id { get; set; }

        bool IsHit { get; set; }
    }
}
