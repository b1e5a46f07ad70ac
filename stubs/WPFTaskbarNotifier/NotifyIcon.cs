// Stand-in for the WPFTaskbarNotifier library's tray icon, with only the members the program
// uses: it keeps a Windows Forms tray icon with the system's default application icon while its
// Visibility is Visible, opens its ContextMenu on a right click and raises MouseDoubleClick.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace WPFTaskbarNotifier
{
    public class NotifyIcon : FrameworkElement
    {
        private readonly Forms.NotifyIcon trayIcon = new Forms.NotifyIcon();

        public event MouseButtonEventHandler MouseDoubleClick;

        public NotifyIcon()
        {
            trayIcon.Icon = SystemIcons.Application;
            trayIcon.MouseUp += OnTrayMouseUp;
            trayIcon.MouseDoubleClick += OnTrayMouseDoubleClick;
            trayIcon.Visible = true;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                trayIcon.Visible = Visibility == Visibility.Visible;
            }
        }

        private void OnTrayMouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            }
        }

        private void OnTrayMouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (MouseDoubleClick != null)
            {
                MouseDoubleClick(this, new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left));
            }
        }
    }
}
