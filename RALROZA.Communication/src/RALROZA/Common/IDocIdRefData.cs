namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a document id reference under a head.
	/// </summary>
	public interface IDocIdRefData
	{
		int Id { get; }
		string Value { get; }
		int HeadId { get; }
	}
}
