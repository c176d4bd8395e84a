/*
 * Extends the base Titles type with an in-memory list of versions that is never stored in the
 * table. Versions can be added only through AssociateVersion, and assigning to Versions throws.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using System.Linq;

namespace RALROZA.Model.sqlitenet.Configuration
{
	public class Titles : RALROZA.Model.sqlitenet.FakeOut.Titles, RALROZA.Model.Interfaces.Configuration.ITitleInfoLocal
	{
		private List<Interfaces.Configuration.IVersionInfoLocal> _Versions;

		[SQLite.Ignore]
		public IEnumerable<Interfaces.Configuration.IVersionInfoLocal> Versions
		{
			get
			{
				// The list is already typed IVersionInfoLocal, so OfType here only drops null
				// entries.
				return this._Versions.OfType<Interfaces.Configuration.IVersionInfoLocal>();
			}
			set
			{
				throw new System.NotImplementedException("Use AssociateVersion to add to this list");
			}
		}

		public void AssociateVersion(Interfaces.Configuration.IVersionInfoLocal version)
		{
			this._Versions.Add(version);
		}

		public void AssociateVersion(IEnumerable<Interfaces.Configuration.IVersionInfoLocal> versions)
		{
			this._Versions.AddRange(versions);
		}

		public Titles () : base()
		{
			this._Versions = new List<Interfaces.Configuration.IVersionInfoLocal>();
		}
	}
}

#pragma warning restore CS1591
