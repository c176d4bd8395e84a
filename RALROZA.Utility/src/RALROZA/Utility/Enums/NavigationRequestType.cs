namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// What a navigation request points at. Relative and RelativeOffset are one value (a percentage of a header).
    /// </summary>
    public enum NavigationRequestType
    {
        Unspecified,
        Header,
        Annotation,
        Favourite,
        Relative,
        RelativeOffset = Relative,
        Selector,
        Range,
        Hit,
        PopUp
    }
}
