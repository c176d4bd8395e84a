using System.Collections.Generic;
using System.Linq;

namespace RALROZA.Common
{
	/// <summary>
	/// One request for a page of an endless list: the action, the item the page hangs on
	/// (AnchorMainId), the item to start from (TargetMainId), how many items to give (BatchSize) and,
	/// for lists that can be filtered, the text to filter by (Query). Feed answers it with the items
	/// found.
	/// </summary>
	public class ObdevexBatch
	{
		public ObdevexAction Action { get; set; }

		public int AnchorMainId { get; set; }

		public int TargetMainId { get; set; }

		public int BatchSize { get; set; }

		public string Query { get; set; }

		public ObdevexBatch() { }

		public ObdevexBatch(ObdevexAction action, int anchorMainId, int targetMainId, int batchSize, string query)
		{
			Action = action;
			AnchorMainId = anchorMainId;
			TargetMainId = targetMainId;
			BatchSize = batchSize;
			Query = query;
		}

		/// <summary>
		/// The answer to this batch: the same action, ids, size and query, carrying the nodes given.
		/// </summary>
		public ObdevexBatch<T> Feed<T>(IEnumerable<T> nodes)
		{
			return new ObdevexBatch<T>(Action, AnchorMainId, TargetMainId, BatchSize, Query)
			{
				Nodes = nodes == null ? new List<T>() : nodes.ToList()
			};
		}
	}
}
