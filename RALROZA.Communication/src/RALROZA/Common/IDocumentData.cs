namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a document: its id and its value.
	/// </summary>
	public interface IDocumentData : IIntValuePairData
	{
	}
}
