namespace Circuit
{
    /// <summary>
    /// The groups the add-element catalogue is filtered by; All is no filter.
    /// </summary>
    public enum LibraryCategory
    {
        All,
        Basic,
        Analog,
        Silicon,
        Digital,
        ICs,
        Circuit
    }
}
