using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A batch together with the items that answer it.
	/// </summary>
	public class ObdevexBatch<T> : ObdevexBatch
	{
		public IEnumerable<T> Nodes { get; set; }

		public ObdevexBatch() { }

		public ObdevexBatch(ObdevexAction action, int anchorMainId, int targetMainId, int batchSize, string query)
			: base(action, anchorMainId, targetMainId, batchSize, query) { }
	}
}
