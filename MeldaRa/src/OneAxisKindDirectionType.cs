namespace MeldaRa
{
    /// <summary>
    /// Direction of an axis captured by the wizard: " [+]", " [-]" or none.
    /// </summary>
    public enum OneAxisKindDirectionType
    {
        DIRECTION_NONE,
        DIRECTION_POSITIVE,
        DIRECTION_NEGATIVE
    }
}
