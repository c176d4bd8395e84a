namespace RALROZA.Model.Interfaces.ComPipeline
{
    public interface ILastPositionForDoc
    {
    }
}
