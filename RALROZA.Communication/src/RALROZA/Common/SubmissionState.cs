namespace RALROZA.Common
{
	/// <summary>
	/// State of a user form submission (stored as a short on it): Received as it is sent, Failed
	/// while its upload waits in the local queue. No number is fixed by the code.
	/// </summary>
	public enum SubmissionState : short
	{
		Received = 0,
		Failed = 1
	}
}
