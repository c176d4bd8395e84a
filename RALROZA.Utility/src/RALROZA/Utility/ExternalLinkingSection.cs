namespace RALROZA.Utility
{
    /// <summary>
    /// Parts of an external link. The handlers spell some parts differently from the payload:
    /// BrandKey is BRAND, TitleRef is TITLE_REF, SecurityToken is PASSWORD (the "token" parameter)
    /// and NAVTYPE is ACTION (it carries "nav").
    /// </summary>
    public enum ExternalLinkingSection
    {
        BRAND,
        BrandKey = BRAND,
        TITLE_REF,
        TitleRef = TITLE_REF,
        VERSION_REF,
        ACTION,
        NAVTYPE = ACTION,
        NAV_DOC_ID,
        NAV_SELECTOR,
        SEARCH_QUERY,
        TERM_START_INDEX,
        TERM_END_INDEX,
        NAV_END_DOC_ID,
        NAV_ID,
        PASSWORD,
        SecurityToken = PASSWORD,
        PUBLISHER,
        ISBN,
        TITLE
    }
}
