namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of one configuration record (id and raw value).
	/// </summary>
	public interface IConfigData
	{
	}
}
