namespace RALROZA.Common
{
	/// <summary>
	/// The foreign keys a user content row needs stitched back after a sync, by position
	/// (null past the last one).
	/// </summary>
	public interface IFKeyList
	{
		IFKey this[int index] { get; }
	}
}
