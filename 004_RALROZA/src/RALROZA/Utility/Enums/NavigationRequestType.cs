namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// What a navigation request points at.
    /// </summary>
    public enum NavigationRequestType
    {
        Unspecified,
        Header,
        Annotation,
        Favourite,
        Relative,
        RelativeOffset,
        Selector,
        Range,
        Hit,
        PopUp
    }
}
