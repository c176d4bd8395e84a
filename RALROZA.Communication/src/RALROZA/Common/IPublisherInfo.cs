using System;
using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A publisher with its titles, as RequTitles answers.
	/// </summary>
	public interface IPublisherInfo
	{
		Guid PublisherRef { get; }

		string Name { get; }

		IEnumerable<ITitleInfo> Titles { get; }
	}
}
