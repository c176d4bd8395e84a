using RALROZA.Model.Interfaces.Content;

namespace RALROZA.Model
{
    /// <summary>
    /// A favourite on a shown document, with its vertical place in it.
    /// </summary>
    public class ContentFavourite : IContentFavourite
    {
        public int Id { get; set; }

        public int YDocHeight { get; set; }

        public int YOffset { get; set; }
    }
}
