namespace RALROZA.Model.Interfaces.MetaContent
{
    /// <summary>
    /// A header together with the spine entry (document) it starts.
    /// </summary>
    public interface IExtendedHeader : IHeader
    {
        int SpineId { get; set; }
    }
}
