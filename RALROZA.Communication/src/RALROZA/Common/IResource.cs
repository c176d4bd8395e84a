namespace RALROZA.Common
{
	/// <summary>
	/// The data of one resource (image, document, media) of a book.
	/// </summary>
	public interface IResource
	{
		int Id { get; set; }

		byte[] Value { get; set; }
	}
}
