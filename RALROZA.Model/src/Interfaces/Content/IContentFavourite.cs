namespace RALROZA.Model.Interfaces.Content
{
    public interface IContentFavourite
    {
        /// <summary>
        /// Favourite id.
        /// </summary>
        int Id { get; set; }
        int YDocHeight { get; set; }
        int YOffset { get; set; }
    }
}
