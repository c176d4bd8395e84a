namespace RALROZA.Common
{
	/// <summary>
	/// The two fields that open most wire DTOs: the protocol id and the session.
	/// </summary>
	public interface IRequestPattern
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
