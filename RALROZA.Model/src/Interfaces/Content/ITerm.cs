namespace RALROZA.Model.Interfaces.Content
{
    public interface ITerm : ICommonTerm
    {
    }
}
