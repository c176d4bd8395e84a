namespace RALROZA.Utility.Interfaces
{
    public interface IQueryToken
    {
        /// <summary>
        /// The text of one token of a parsed search query.
        /// </summary>
        string Token { get; }
    }
}
