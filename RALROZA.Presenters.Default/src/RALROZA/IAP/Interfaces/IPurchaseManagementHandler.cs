namespace RALROZA.IAP.Interfaces
{
	/// <summary>
	/// The platform's own in-app purchase manager, where a platform has one.
	/// </summary>
	public interface IPurchaseManagementHandler
	{
	}
}
