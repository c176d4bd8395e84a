/*
 * Extends the base Publishers type with an in-memory list of titles that is never stored in the
 * table. Titles can be added only through AssociateTitle, and assigning to Titles throws.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;

namespace RALROZA.Model.sqlitenet.Configuration
{
	public class Publishers : RALROZA.Model.sqlitenet.FakeOut.Publishers, RALROZA.Model.Interfaces.Configuration.IPublisherInfoLocal
	{
		private List<Interfaces.Configuration.ITitleInfoLocal> _Titles;
		
		[SQLite.Ignore]
		public IEnumerable<ITitleInfo> Titles
		{
			get
			{
				// OfType drops null entries and any entry that is not also an ITitleInfo.
				return this._Titles.OfType<ITitleInfo>();
			}
			set
			{
				throw new System.NotImplementedException("Titles can not be set maunually, use AssociateTitle");
			}
		}

		public void AssociateTitle(Interfaces.Configuration.ITitleInfoLocal title) 
		{
			this._Titles.Add(title);
		}

		public void AssociateTitle(IEnumerable<Interfaces.Configuration.ITitleInfoLocal> titles)
		{
			this._Titles.AddRange(titles);
		}

		public Publishers () : base()
		{	
			this._Titles = new List<Interfaces.Configuration.ITitleInfoLocal>();
		}
	}
}

#pragma warning restore CS1591
