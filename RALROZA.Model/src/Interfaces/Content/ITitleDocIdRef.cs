namespace RALROZA.Model.Interfaces.Content
{
    public interface ITitleDocIdRef : ICommonTitleDocIdRef
    {
    }
}
