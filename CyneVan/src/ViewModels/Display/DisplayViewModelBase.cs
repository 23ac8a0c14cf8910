/*
 * Holds a display's foreground and background colours in two forms, as System.Drawing colours and
 * as WPF Media colours converted in the constructor, so both kinds of caller can read them.
 */
using Drawing= System.Drawing;
using System.Windows.Media;

namespace CyneVan.ViewModels.Display
{
    public class DisplayViewModelBase : Cinch.ViewModelBase
    {
        public DisplayViewModelBase(Drawing.Color foreGroundColor, Drawing.Color backGroundColor)
        {
            this.ForegroundColor = foreGroundColor;
            // FromRgb takes only red, green and blue, so the WPF colour is fully opaque whatever
            // alpha the Drawing colour had.
            this.Foreground = System.Windows.Media.Color.FromRgb(foreGroundColor.R, foreGroundColor.G, foreGroundColor.B);

            this.BackgroundColor = backGroundColor;
            this.Background = System.Windows.Media.Color.FromRgb(backGroundColor.R, backGroundColor.G, backGroundColor.B);
        }

    #region Properties

        public Drawing.Color BackgroundColor
        {
            get;
            private set;
        }

        public System.Windows.Media.Color Foreground
        {
            get;
            private set;
        }

        public Drawing.Color ForegroundColor
        {
            get;
            private set;
        }

        public System.Windows.Media.Color Background
        {
            get;
            private set;
        }
    #endregion
    }
}
