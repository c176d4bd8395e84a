namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface IMetaTitle : ICommonMetaTitle, IDisposable
    {
    }
}
