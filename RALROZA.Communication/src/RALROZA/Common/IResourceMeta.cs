
namespace RALROZA.Common
{
	/// <summary>
	/// What is known about one resource of a book, without its data.
	/// </summary>
	public interface IResourceMeta
	{
		int Id { get; set; }

		string Title { get; set; }

		string Description { get; set; }

		ResourceType Type { get; set; }
	}
}
