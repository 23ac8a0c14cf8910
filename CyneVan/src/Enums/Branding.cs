namespace CyneVan.Enums
{
    /// <summary>
    /// The brand the program shows. It is stored by name.
    /// </summary>
    public enum Branding
    {
        Neutral,
        Pririnor,
        Brinebex,
        IxleRa
    }
}
