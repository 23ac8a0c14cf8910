namespace CyneVan.Keyboards
{
    /// <summary>
    /// The keypad of a feeder's handheld. It is stored by name in FeedingPlant.xml; the number is
    /// the keyboard type that TerminalDisplay passes on in the refresh request.
    /// </summary>
    public enum KeyboardType
    {
        UNDEFINED = 0,
        TWELVE_KEYS = 1,
        FIFTEEN_KEYS = 2,
        MULTILYSER = 3
    }
}
