/*
 * Declares MediaPresenter, a public class with no members or behavior.
 */
namespace RALROZA.Presenters.Default
{
    public class MediaPresenter
    {
    }
}
