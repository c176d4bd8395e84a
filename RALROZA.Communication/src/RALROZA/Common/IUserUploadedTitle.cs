using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A book the user uploaded to be turned into a title, with how far the server has got with it.
	/// </summary>
	public interface IUserUploadedTitle
	{
		long TableId { get; }

		Guid TableGuid { get; }

		long UserId { get; }

		long TitleId { get; }

		short UploadState { get; }

		DateTime LastModified { get; }

		DateTime CreationDate { get; }

		string BookName { get; }

		Guid TitleRef { get; }
	}
}
