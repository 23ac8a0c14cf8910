// Stand-in for the Telerik WPF docking and menu controls, which no registry serves. Only the members
// that NetTerminal Plus uses, doing the plain work: the docking is a DockPanel of split containers
// with a document host, a pane group is a tab control, a pane is a tab with a title that can be
// hidden, pinned or taken out of its group, and the context menu is a WPF context menu.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Docking")]

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState { DockedLeft, DockedRight, DockedTop, DockedBottom, FloatingDockable }

    /// <summary>Tells which pane changed its state.</summary>
    public class StateChangeEventArgs : RoutedEventArgs
    {
        public StateChangeEventArgs(RadPane pane)
        {
            Pane = pane;
        }

        public RadPane Pane { get; private set; }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Docking;

    /// <summary>The docking area: split containers docked to their side, the document host filling the rest.</summary>
    public class RadDocking : DockPanel
    {
        public static readonly DependencyProperty DocumentHostProperty = DependencyProperty.Register(
            "DocumentHost", typeof(UIElement), typeof(RadDocking), new PropertyMetadata(null, (d, e) =>
            {
                RadDocking docking = (RadDocking)d;
                if (e.OldValue != null) docking.Children.Remove((UIElement)e.OldValue);
                if (e.NewValue != null) docking.Children.Add((UIElement)e.NewValue);
            }));

        public RadDocking()
        {
            LastChildFill = true;
        }

        public UIElement DocumentHost
        {
            get { return (UIElement)GetValue(DocumentHostProperty); }
            set { SetValue(DocumentHostProperty, value); }
        }

        /// <summary>A pane of this docking was closed (hidden).</summary>
        public event EventHandler<StateChangeEventArgs> Close;

        /// <summary>A pane of this docking was unpinned.</summary>
        public event EventHandler<StateChangeEventArgs> Unpin;

        internal void OnClose(RadPane pane)
        {
            Close?.Invoke(this, new StateChangeEventArgs(pane));
        }

        internal void OnUnpin(RadPane pane)
        {
            Unpin?.Invoke(this, new StateChangeEventArgs(pane));
        }
    }

    /// <summary>A group of pane groups, docked where InitialPosition says.</summary>
    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register(
            "InitialPosition", typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft, (d, e) =>
            {
                Dock dock = Dock.Left;
                switch ((DockState)e.NewValue)
                {
                    case DockState.DockedRight: dock = Dock.Right; break;
                    case DockState.DockedTop: dock = Dock.Top; break;
                    case DockState.DockedBottom: dock = Dock.Bottom; break;
                }
                DockPanel.SetDock((UIElement)d, dock);
            }));

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }
    }

    /// <summary>Panes shown as tabs.</summary>
    public class RadPaneGroup : TabControl
    {
    }

    /// <summary>
    /// A pane: a tab whose Title is its header. Its context menu offers Floating, Dockable, Tabbed
    /// document, Auto hide and Hide; this docking has no floating windows, so the first three keep
    /// the pane docked where it is.
    /// </summary>
    public class RadPane : TabItem
    {
        public RadPane()
        {
            var menu = new RadContextMenu();
            foreach (string header in new[] { "Floating", "Dockable", "Tabbed document", "Auto hide", "Hide" })
            {
                menu.Items.Add(new RadMenuItem { Header = header });
            }
            ((RadMenuItem)menu.Items[0]).Click += (s, e) => IsPinned = true;
            ((RadMenuItem)menu.Items[1]).Click += (s, e) => IsPinned = true;
            ((RadMenuItem)menu.Items[2]).Click += (s, e) => IsPinned = true;
            ((RadMenuItem)menu.Items[3]).Click += (s, e) => IsPinned = false;
            ((RadMenuItem)menu.Items[4]).Click += (s, e) => IsHidden = true;
            RadContextMenu.SetContextMenu(this, menu);
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(object), typeof(RadPane), new PropertyMetadata(null, (d, e) => ((RadPane)d).Header = e.NewValue));

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            "IsHidden", typeof(bool), typeof(RadPane), new PropertyMetadata(false, (d, e) =>
            {
                RadPane pane = (RadPane)d;
                pane.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
                if ((bool)e.NewValue) pane.Docking?.OnClose(pane);
            }));

        public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
            "IsPinned", typeof(bool), typeof(RadPane), new PropertyMetadata(true, (d, e) =>
            {
                RadPane pane = (RadPane)d;
                if (!(bool)e.NewValue) pane.Docking?.OnUnpin(pane);
            }));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        private RadDocking Docking
        {
            get
            {
                DependencyObject node = this;
                while (node != null && !(node is RadDocking))
                {
                    node = LogicalTreeHelper.GetParent(node) ?? (node is Visual ? VisualTreeHelper.GetParent(node) : null);
                }
                return (RadDocking)node;
            }
        }

        /// <summary>Takes the pane out of the group that holds it.</summary>
        public void RemoveFromParent()
        {
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this) ?? LogicalTreeHelper.GetParent(this) as ItemsControl;
            owner?.Items.Remove(this);
        }
    }

    /// <summary>A context menu, attached to an element with SetContextMenu.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, (d, e) =>
            {
                if (d is FrameworkElement element) element.ContextMenu = (ContextMenu)e.NewValue;
            }));

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }
    }

    public class RadMenuItem : MenuItem
    {
    }
}
