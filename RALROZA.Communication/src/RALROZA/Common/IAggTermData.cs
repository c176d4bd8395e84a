namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of an aggregated term: its id and text, and the packed ids of the heads it occurs in.
	/// </summary>
	public interface IAggTermData : IIntValuePairData
	{
		byte[] HeadIdsValue { get; }
	}
}
