using System;
using RALROZA.Common;

namespace RALROZA.Interfaces.Views
{
	/// <summary>
	/// One history item, flattened to plain values for the front end.
	/// </summary>
	public interface IHistoryItemDisplay
	{
		int Index { get; set; }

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
