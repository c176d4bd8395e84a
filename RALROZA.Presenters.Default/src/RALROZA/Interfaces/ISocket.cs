namespace RALROZA.Interfaces
{
	/// <summary>
	/// A channel through which long jobs (downloads, updates, searches) push their progress and
	/// results to the front end.
	/// </summary>
	public interface ISocket
	{
		void ClearPending();
	}
}
