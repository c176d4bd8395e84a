using System;

namespace RALROZA.Common
{
	/// <summary>
	/// One user content row on the wire: the row's Guid and its serialized model.
	/// </summary>
	public interface IUCDataRow
	{
		Guid RowReference { get; }

		byte[] Data { get; }
	}
}
