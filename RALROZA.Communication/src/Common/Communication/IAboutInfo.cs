namespace Common.Communication
{
	/// <summary>
	/// An about page of a library in one language.
	/// </summary>
	public interface IAboutInfo
	{
	}
}
