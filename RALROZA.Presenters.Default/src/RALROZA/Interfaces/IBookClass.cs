using System;
using System.Threading;
using System.Threading.Tasks;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Search.Interfaces;

namespace RALROZA.Interfaces
{
	/// <summary>
	/// One opened book: its content, meta content, user content and search, as the presenters use it.
	/// </summary>
	public interface IBookClass
	{
		int VersionId { get; set; }

		IContent Content { get; }

		ICommunity Community { get; }

		Tuple<Task, CancellationTokenSource> ActiveSearch { get; set; }

		void DisposeUserContentOfBook();

		void DisposeBook();

		void LoadContent(string iebKey, string contentPath, ILogManager logManager, int versionId);

		void LoadMetaContent(string iebKey, string contentPath, ILogManager logManager, bool loadAll = true);

		void LoadMetaUserContent(string iebKey, string userContentPath, ILogManager logManager);

		IMetaContent MetaContent { get; }

		IMetaUserContent MetaUserContent { get; }

		ISearchResultsManager SearchResultsManager { get; set; }

		IUserContent UserContent { get; }
	}
}
