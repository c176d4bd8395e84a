namespace RALROZA.Common
{
	/// <summary>
	/// A title of a subscription, with the product it is sold as.
	/// </summary>
	public interface ISubscribedInfo : ITitleInfo
	{
		string ProductName { get; }

		string MasterCode { get; }

		string ProductCode { get; }
	}
}
