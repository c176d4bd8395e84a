namespace RALROZA.Common
{
	/// <summary>
	/// A stretch of a document between two positions; ranges order by their start.
	/// </summary>
	public interface IRange : IComparable<IRange>, ICloneable
	{
		Position Start { get; set; }

		Position End { get; set; }
	}
}
