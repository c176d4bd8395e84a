namespace RALROZA.Model.Interfaces.Content
{
    public interface IField : ICommonField
    {
    }
}
