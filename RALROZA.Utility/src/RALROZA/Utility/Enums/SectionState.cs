namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Whether a library section is open.
    /// </summary>
    public enum SectionState
    {
        Expanded = 0,
        Collapsed = 1
    }
}
