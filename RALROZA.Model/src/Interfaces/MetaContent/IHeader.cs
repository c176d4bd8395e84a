namespace RALROZA.Model.Interfaces.MetaContent
{
    /// <summary>
    /// A header of a book's table of contents: its text, its parent header and, after a search,
    /// how it scored.
    /// </summary>
    public interface IHeader
    {
        int Id { get; set; }

        string Value { get; set; }

        int Parent { get; set; }

        int ChildCount { get; set; }

        int ChildrenHitCount { get; set; }

        int HitCount { get; set; }

        bool IsHit { get; set; }

        int Rank { get; set; }

        double Score { get; set; }
    }
}
