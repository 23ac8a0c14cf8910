// Stand-in for Infralution.Localization.Wpf, which no registry serves. NetTerminal Plus uses only
// CultureManager.UICulture: setting it switches the UI culture of the application's thread, so that
// resources are looked up in that language, and tells who listens.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        public static event EventHandler UICultureChanged;

        public static CultureInfo UICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
