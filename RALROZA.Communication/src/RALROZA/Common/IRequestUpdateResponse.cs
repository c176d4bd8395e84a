namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestUpdate, sent back as RequUpdateR.
	/// </summary>
	public interface IRequestUpdateResponse
	{
		StatusCode Status { get; }
		IEnumerable<byte[]> InstructionSets { get; set; }
		Guid StartingVersionRef { get; }
	}
}
