/*
 * Generic EventArgs that carries one read-only value set in the constructor;
 * RegistryBrandingProvider uses it to pass the new branding.
 */
using System;
namespace CyneVan.Helpers.QueryBranding
{
    /// <summary>
    ///  Provides BrandingEvents arguments
    /// </summary>
    public class BrandingEventArgs<T> : EventArgs
    {
        private T m_value;

        public BrandingEventArgs(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get { return m_value; }
        }
    }
}
