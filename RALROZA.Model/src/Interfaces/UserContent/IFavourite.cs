using RALROZA.Common;

namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IFavourite : IModel
    {
        int Id { get; set; }
        Guid Guid { get; set; }
        /// <summary>
        /// The title of the favourite.
        /// </summary>
        string Value { get; set; }
        int DocumentId { get; set; }
        int YDocHeight { get; set; }
        int YOffset { get; set; }
        string Folder { get; set; }
        DateTime LastUpdate { get; set; }
        /// <summary>
        /// Title path, section title and spine id of DocumentId, filled by the presenter (not stored).
        /// </summary>
        string Location { get; set; }
        string Section { get; set; }
        int Spine { get; set; }
    }
}
