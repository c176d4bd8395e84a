namespace RALROZA.Model.Interfaces.Content
{
    public interface IContentGen
    {
    }
}
