namespace RALROZA.Common
{
	/// <summary>
	/// Marks a DTO that the publisher's server sends back as an answer.
	/// </summary>
	public interface IResponsePattern
	{
	}
}
