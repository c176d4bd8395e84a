/*
 * The rows of one table, keyed by TableRef. They are sent as a concrete list of UCDataRow, while
 * callers see the IUCDataRow view.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class UCTableRows : IUCTableRows
	{
		public UCTableRows()
		{
			TransportRows = new List<UCDataRow>();
		}
		public UCTableRows(TableRef tableReference, IEnumerable<IUCDataRow> rows)
		{
			TableReference = tableReference;
			Rows = rows;
		}
		[ProtoMember(1)]
		public TableRef TableReference { get; set; }
		[ProtoMember(2)]
		public List<UCDataRow> TransportRows { get; set; }
		public IEnumerable<IUCDataRow> Rows 
		{ 
			get { return TransportRows.OfType<IUCDataRow>(); }
			set {
				// Null becomes an empty list. Rows of any other IUCDataRow type are dropped, so
				// only UCDataRow instances are sent.
				if(value == null)
					TransportRows = new List<UCDataRow>();
				else
					TransportRows = value.OfType<UCDataRow>().ToList(); 
				}
		}
	}
}
