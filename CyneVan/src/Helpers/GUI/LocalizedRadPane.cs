/*
 * Telerik RadPane whose context-menu item headers are replaced with localized texts once the pane
 * has loaded. The constructor fills a five-entry array from MainWindow resources and hooks Loaded.
 * On load, item i of the pane's RadContextMenu receives text i, so the menu's item order must
 * match the array order.
 */
using System.Windows;
using System.Windows.Interop;
using CyneVan.Resources.Views;
using CyneVan.Resources.Views.ModalWindows;
using Telerik.Windows.Controls;
using System.Windows.Controls;

namespace CyneVan.Helpers.GUI
{
    public class LocalizedRadPane : RadPane
    {
        private readonly string[] localizedheaderText;

        public LocalizedRadPane()
            :base()
        {
            // The order is floating, dockable, tabbed document, auto hide and hide; a menu with
            // more than five items would run past the array and throw IndexOutOfRangeException.
            localizedheaderText = new string[5];
            localizedheaderText[0] = CyneVan.Resources.Views.MainWindow.CONTEXT_MENU_RADPANE_HEADER_FLOATING;
            localizedheaderText[1] = CyneVan.Resources.Views.MainWindow.CONTEXT_MENU_RADPANE_HEADER_DOCKABLE;
            localizedheaderText[2] = CyneVan.Resources.Views.MainWindow.CONTEXT_MENU_RADPANE_HEADER_TABBED_DOCUMENT; 
            localizedheaderText[3] = CyneVan.Resources.Views.MainWindow.CONTEXT_MENU_RADPANE_HEADER_AUTO_HIDE;
            localizedheaderText[4] = CyneVan.Resources.Views.MainWindow.CONTEXT_MENU_RADPANE_HEADER_HIDE;

            this.Loaded += (sender, routedEventArgs) =>
                {
                    // A pane with no context menu attached is left unchanged.
                    RadContextMenu context = RadContextMenu.GetContextMenu(this);
                    if (context != null)
                    {
                        // Each item is cast to RadMenuItem, so a separator or any other item type
                        // would throw InvalidCastException.
                        for (int i = 0; i < context.Items.Count; i++)
                        {
                            ((RadMenuItem)context.Items[i]).Header = localizedheaderText[i];
                        }
                    }
                };
        }

        private void RadPane_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            RadContextMenu context = RadContextMenu.GetContextMenu(this);
            if (context != null)
            {
                for (int i = 0; i < context.Items.Count; i++)
                {
                    ((RadMenuItem)context.Items[i]).Header = localizedheaderText[i];
                }
            }
        }
    }
}
