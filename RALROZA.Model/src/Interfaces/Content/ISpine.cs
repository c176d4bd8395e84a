namespace RALROZA.Model.Interfaces.Content
{
    public interface ISpine : ICommonSpine
    {
    }
}
