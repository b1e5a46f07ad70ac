// Stand-in for the WPFTaskbarNotifier library's popup window, with only the members the program
// uses: a borderless, topmost window kept out of the taskbar, shown at the bottom right of the
// desktop's work area. Hiding it later is left to the window that derives from it.
using System;
using System.Windows;

namespace WPFTaskbarNotifier
{
    public class TaskbarNotifier : Window
    {
        public TaskbarNotifier()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
        }

        public void Notify()
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - Width;
            Top = workArea.Bottom - Height;
            Show();
        }

        public void ForceHidden()
        {
            Hide();
        }

        protected virtual void OnUIClicked(object sender, EventArgs e)
        {
        }
    }
}
