using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request that the AI professor processes a book version.
	/// </summary>
	public interface IPostProcessBook : ITerminalRequest
	{
		Guid VersionRef { get; }
	}
}
