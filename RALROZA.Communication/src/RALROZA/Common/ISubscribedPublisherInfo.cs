using System;
using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A publisher as the server lists it for a user: its subscribed titles (TotalTitles counts all of
	/// them when only a page is sent) and the titles the user uploaded.
	/// </summary>
	public interface ISubscribedPublisherInfo
	{
		Guid PublisherRef { get; }

		string Name { get; }

		IEnumerable<ISubscribedInfo> Titles { get; }

		int TotalTitles { get; }

		IEnumerable<ISubscribedInfo> UserUploadedTitles { get; }

		IEnumerable<IUserUploadedTitle> UserUploadedTitleInfos { get; }
	}
}
