using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A request for one or more pages of an endless list; the reply carries the same message with
	/// each batch replaced by its answered ObdevexBatch&lt;T&gt;.
	/// </summary>
	public class ObdevexMessage
	{
		public IEnumerable<ObdevexBatch> Batches { get; set; }
	}
}
