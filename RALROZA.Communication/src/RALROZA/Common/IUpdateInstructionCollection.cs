using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// The instructions that update a book from one version to another.
	/// </summary>
	public interface IUpdateInstructionCollection : IModel
	{
		IEnumerable<IUpdateInstruction> this[UpdateAction index] { get; }

		void AddAction(UpdateAction action, int targetRowId, int targetSourceId, TableRef tableRef);

		IEnumerable<IUpdateInstruction> Fetch(UpdateAction action, TableRef table);
	}
}
