/*
 * Request and response each wrap one ObdevexBatch; the titles request also lists title strings to
 * exclude.
 */
using RALROZA.Common;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Library
{
	public class Flow
	{
		public ObdevexBatch FlowRequest { get; set; }
	}

	public class FlowR
	{
		public ObdevexBatch FlowResponse { get; set; }
	}

	public class FlowTitlesRequest: Flow
	{
		public IEnumerable<string> ExcludeTitles { get; set; }

	}
}
