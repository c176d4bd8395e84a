namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IAnnotationTransport
    {
        /// <summary>
        /// The serialized annotation row.
        /// </summary>
        byte[] Annotation { get; set; }
        /// <summary>
        /// The serialized rows of its ranges.
        /// </summary>
        List<byte[]> Ranges { get; set; }
    }
}
