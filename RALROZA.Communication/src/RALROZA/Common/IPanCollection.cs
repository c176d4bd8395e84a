using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A collection of interned strings whose ids are 1-based positions, as the title tables use them.
	/// </summary>
	public interface IPanCollection
	{
		void Load(IEnumerable<string> initialCollection);
		Dictionary<string, int> ToDictionary();
	}
}
