namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// Maps a local version id (a) to the key of its content storage (b).
    /// </summary>
    public interface IA
    {
        int a { get; set; }

        string b { get; set; }
    }
}
