namespace Common.Utility
{
	/// <summary>
	/// How far the server has prepared a title for the professor chat. FAILED is also what the client
	/// reports when it could not ask.
	/// </summary>
	public enum ProfessorProcessingState
	{
		NotProcessed = 0,
		Processing = 1,
		Processed = 2,
		FAILED = 3
	}
}
