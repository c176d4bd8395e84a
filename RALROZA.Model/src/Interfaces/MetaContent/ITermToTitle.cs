namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ITermToTitle : ICommonTermToTitle
    {
    }
}
