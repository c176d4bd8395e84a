namespace RALROZA.Model.Interfaces.UserContent
{
    public interface ICommonAnnotation
    {
        int Id { get; set; }
    }
}
