/*
 * Wraps a Guid with a string property that formats the Guid on get and parses text on set.
 */
namespace RALROZA.Model.sqlitenet;

internal class GuidValue
{
    public Guid Guid { get; set; }

    public string PseudoGuid
    {
        get => this.Guid.ToString();
        // Guid.Parse throws on null or badly formed text.
        set => this.Guid = Guid.Parse(value);
    }

    public GuidValue()
    {
        this.Guid = new Guid();
    }

    public GuidValue(string pseudoGuid)
    {
        this.Guid = Guid.Parse(pseudoGuid);
    }
}
