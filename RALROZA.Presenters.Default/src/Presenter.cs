using RALROZA.Presenters.Interfaces;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Base class for presenters
    /// </summary>
    public abstract class Presenter : IPresenter
    {
        protected Presenter()
        {
        }
    }
}
