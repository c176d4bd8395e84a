using System;
using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// The reading sessions of one title, as PutActivity uploads them.
	/// </summary>
	public interface ITitleActivity
	{
		Guid TitleRef { get; }

		IEnumerable<ITitleUse> Activity { get; }
	}
}
