using System;

namespace RALROZA.Common
{
	/// <summary>
	/// One item of the user's history (a visited place, resource or link).
	/// </summary>
	public interface IGenericHistoryItem : IModel
	{
		int Id { get; set; }

		int ObjectId { get; set; }

		string SupplementaryText { get; set; }

		string SecondaryText { get; set; }

		DateTime CreationDate { get; set; }

		HistoryType Type { get; set; }

		string RawData { get; set; }

		string Outspots { get; set; }

		string Selector { get; set; }
	}
}
