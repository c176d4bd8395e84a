namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// What to do with the current migration conflict item: cancel the edit, save it or delete it.
    /// </summary>
    public enum ManipulateType
    {
        Cancel = 0,
        Save,
        Delete
    }
}
