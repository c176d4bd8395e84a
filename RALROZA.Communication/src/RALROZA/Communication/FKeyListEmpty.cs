using RALROZA.Common;

namespace RALROZA.Communication
{
	/// <summary>
	/// The key list of a row that points at no other row: every position is empty.
	/// </summary>
	public class FKeyListEmpty : IFKeyList
	{
		public IFKey this[int index]
		{
			get { return null; }
		}
	}
}
