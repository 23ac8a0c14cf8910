namespace CyneVan.Helpers.QueryBranding
{
    /// <summary>
    /// Reads and stores the branding of the installation.
    /// </summary>
    public interface IBrandingProvider
    {
        Enums.Branding GetBranding();

        bool SetBranding(string branding);
    }
}
