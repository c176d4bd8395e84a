using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// The user content rows of one table in an upload or download (new, modified or deleted set).
	/// </summary>
	public interface IUCTableRows
	{
		TableRef TableReference { get; }

		IEnumerable<IUCDataRow> Rows { get; }
	}
}
