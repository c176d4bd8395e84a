namespace RALROZA.Presenters.Interfaces
{
	/// <summary>
	/// A presenter that mediates between a model and the views.
	/// </summary>
	public interface IPresenter
	{
	}
}
