namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a resource of a book: id, bytes, name and resource type.
	/// </summary>
	public interface IResourceData
	{
		int Id { get; }
		byte[] Value { get; }
		string Name { get; }
		int ResourceType { get; }
	}
}
