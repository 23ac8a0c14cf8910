/*
 * Reads and writes a Branding string under the machine-wide uninstall key for NetTerminal Plus and
 * maps it to Enums.Branding. GetBranding opens the key read-only and falls back to Neutral when
 * the key or value is missing or unmatched, or when access is denied. SetBranding opens or creates
 * the key for writing, stores the string, and then raises the static BrandingChanged event with
 * the parsed enum. Both methods use one shared key field and close it in finally.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Security;

namespace CyneVan.Helpers.QueryBranding
{
    public class RegistryBrandingProvider :IBrandingProvider
    {
        public delegate void BrandingChangedEventHandler(object sender, BrandingEventArgs<Enums.Branding> args);

        /// <summary>
        /// Holds whichever key the running method opened; that method's finally block closes it.
        /// </summary>
        private RegistryKey netTerminalPlusUninstallKey;
        /// <summary>
        /// Static, so subscribers hear changes made through any instance.
        /// </summary>
        public static event BrandingChangedEventHandler BrandingChanged;

        public Enums.Branding GetBranding()
        {
            try
            {
                netTerminalPlusUninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\NetTerminal Plus", false);

                // If registry key does not exist, use neutral branding
                if (netTerminalPlusUninstallKey == null)
                {
                    return Enums.Branding.Neutral;
                }

                if (netTerminalPlusUninstallKey.GetValue("Branding") == null)
                {
                    return Enums.Branding.Neutral;
                }

                string branding = netTerminalPlusUninstallKey.GetValue("Branding").ToString();

                // The comparison is ordinal and case-sensitive, so a stored value that differs
                // only in case yields Neutral.
                foreach (string name in Enum.GetNames(typeof(Enums.Branding)))
                {
                    if (name == branding)
                    {
                        return (Enums.Branding)Enum.Parse(typeof(Enums.Branding), name);
                    }
                }

                return Enums.Branding.Neutral;
            }
            catch (SecurityException)
            {
                // Denied registry access yields Neutral instead of an exception.
                return Enums.Branding.Neutral;
            }
            finally
            {
                // Close Registry Key
                if (netTerminalPlusUninstallKey != null)
                {
                    netTerminalPlusUninstallKey.Close();
                }
            }
        }

        public bool SetBranding(string branding)
        {
            try
            {
                // Only IOException is caught below, so any other failure while opening or writing
                // reaches the caller.
                netTerminalPlusUninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\NetTerminal Plus", true);

                // If registry key does not exists, create
                if (netTerminalPlusUninstallKey == null)
                {
                    // The key returned by CreateSubKey is closed and the key is reopened for
                    // writing.
                    Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\NetTerminal Plus").Close();
                    netTerminalPlusUninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\NetTerminal Plus", true);
                }

                // Write new branding value to Registry
                netTerminalPlusUninstallKey.SetValue("Branding", branding);

                // Notify on Branding Change
                if (BrandingChanged != null)
                {
                    // Raised only when there are subscribers. Enum.Parse runs after the value has
                    // been written, so an unknown name throws ArgumentException out of the method
                    // instead of returning false.
                    BrandingChanged(this, new BrandingEventArgs<Enums.Branding>((Enums.Branding)Enum.Parse(typeof(Enums.Branding), branding)));
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                // Close Registry Key
                if (netTerminalPlusUninstallKey != null)
                {
                    netTerminalPlusUninstallKey.Close();
                }
            }
        }
    }
}
